/*
 * Handles the WebView's permission prompts and file-input requests for MainActivity, sharing state
 * with it. The constructor registers itself on the activity. The pending file callback and the
 * photo URI are kept on the activity for the result of IMAGE_CHOOSER_ACTIVITY_CODE. Resource
 * permissions go only to pages whose scheme, host and port match the app's base URL.
 */
using Android.Webkit;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Java.Text;
using Java.Util;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;
using System;

namespace Pelvoza.Droid
{
    // WebChromeClient gets notified on long running tasks (download, js dialogs etc.)
    public class TaxiWebChromeClient : WebChromeClient
    {
        MainActivity _activity;

        public TaxiWebChromeClient(MainActivity activity)
        {
            _activity = activity;
            _activity.TaxiWebChromeClient = this;
        }

        public override void OnPermissionRequest(PermissionRequest request)
        {
            // The grant or deny runs on the UI thread. GetLeftPart(Authority) reduces both URLs to
            // scheme, host and port, so differences in path are ignored while a different port or
            // scheme is denied.
            _activity.RunOnUiThread(() =>
            {
                // Only the taxi server's own pages get the camera or the microphone.
                if (new System.Uri(request.Origin.ToString()).GetLeftPart(UriPartial.Authority) == new System.Uri(PelvoZa.AppSettings.BaseUrl).GetLeftPart(UriPartial.Authority))
                    request.Grant(request.GetResources());
                else
                    request.Deny();
            });
        }

        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            // Only one chooser may be open at a time. If a callback is still pending, it is
            // answered with null and cleared, and false is returned, so this new request gets no
            // chooser.
            if (_activity.InputFileCallback != null)
            {
                _activity.InputFileCallback.OnReceiveValue(null);
                _activity.InputFileCallback = null;
                return false;
            }
            _activity.InputFileCallback = filePathCallback;

            try
            {
                Intent intent = null;
                if (!fileChooserParams.IsCaptureEnabled)
                {
                    intent = fileChooserParams.CreateIntent();
                }
                else
                {
                    // With ExtraOutput set, the camera writes the photo to the file-provider URI
                    // instead of returning it. The URI is therefore kept on the activity to be
                    // read when the result arrives, and the grant flags let the camera app write
                    // there.
                    var captureIntent = new Intent(MediaStore.ActionImageCapture);
                    File file = new File(
                        _activity.GetDir("image", FileCreationMode.Append),
                        DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png"
                    );
                    _activity.PhotoUri = FileProvider.GetUriForFile(_activity, _activity.PackageName + ".fileprovider", file);
                    captureIntent.PutExtra(MediaStore.ExtraOutput, _activity.PhotoUri);
                    captureIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    captureIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);

                    var galleryIntent = new Intent(Intent.ActionGetContent);
                    galleryIntent.AddCategory(Intent.CategoryOpenable);
                    galleryIntent.SetType("image/*");

                    // Gallery picking is the chooser's main intent and camera capture is added as
                    // an initial intent, so both appear in one list.
                    intent = Intent.CreateChooser(galleryIntent, "Сфотографируйте или выберите файл");
                    intent.PutExtra(Intent.ExtraInitialIntents, new IParcelable[] { captureIntent });
                }
                _activity.StartActivityForResult(intent, MainActivity.IMAGE_CHOOSER_ACTIVITY_CODE);
            }
            catch (System.Exception e)
            {
                Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert("Ошибка", e.Message, "OK");
                // Clearing the callback on failure keeps the next request from being treated as
                // still pending.
                _activity.InputFileCallback = null;
                return false;
            }
            return true;
        }
    }
}
