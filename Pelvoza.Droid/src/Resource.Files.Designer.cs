#pragma warning disable 1591

namespace Pelvoza.Droid {
	
	
	public partial class Resource {
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public partial class Mipmap {
			
			// aapt resource value: 0x7F0D0000
			public const int icon = 2131558400;
			
			private Mipmap() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7F0E0000
			public const int AlarmSiren = 2131623936;
			
			// aapt resource value: 0x7F0E0001
			public const int UrgentlyAlarmSiren = 2131623937;
			
			private Raw() {
			}
		}
		
		public class Xml {
			
			// aapt resource value: 0x7F0F0000
			public const int file_paths = 2131886080;
			
			// aapt resource value: 0x7F0F0001
			public const int image_share_filepaths = 2131886081;
			
			// aapt resource value: 0x7F0F0002
			public const int standalone_badge = 2131886082;
			
			// aapt resource value: 0x7F0F0003
			public const int standalone_badge_gravity_bottom_end = 2131886083;
			
			// aapt resource value: 0x7F0F0004
			public const int standalone_badge_gravity_bottom_start = 2131886084;
			
			// aapt resource value: 0x7F0F0005
			public const int standalone_badge_gravity_top_start = 2131886085;
			
			// aapt resource value: 0x7F0F0006
			public const int standalone_badge_offset = 2131886086;
			
			// aapt resource value: 0x7F0F0007
			public const int xamarin_essentials_fileprovider_file_paths = 2131886087;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
