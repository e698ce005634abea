using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Pelvoza;

namespace PelvoZa
{
    public class RequestQueueItem<T>
    {
        public long Id { get; set; }
        public T Item { get; set; }
    }

    public class RequestQueue<T>
    {
        List<RequestQueueItem<T>> _localQueue;
        long _lastId;
        long _currentId = -1;
        string _name;
        int _interval;
        int _packetSize;
        int _backupInterval;
        string _backupPath;
        public Func<List<T>, bool> OnRequestList;

        private Task _requestTask;
        private Task _backupTask;
        readonly object _lock = new object();

        public RequestQueue(string name, int capacity, int interval, int packetSize, string backupFile, int backupInterval)
        {
            _localQueue = new List<RequestQueueItem<T>>(capacity);
            _interval = interval;
            _backupInterval = backupInterval;
            _backupPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), backupFile);
            _name = name;
            _packetSize = packetSize;
        }

        public void Send(T item)
        {
            lock (_lock)
            {
                _localQueue.Add(new RequestQueueItem<T>() { Id = _lastId, Item = item });
                _lastId++;
            }
        }

        public void Backup()
        {
            string jsonQueue = "";

            if (_localQueue.Count == 0)
            {
                System.Console.WriteLine("RequestQueue " + _name + " zero backup...");
                System.IO.File.Delete(_backupPath); // отправленное не восстанавливается заново
                return;
            }

            System.Console.WriteLine("RequestQueue " + _name + " start backuping...");

            lock (_lock)
            {
                _localQueue.RemoveAll(t => { return t.Id <= _currentId; });
                jsonQueue = JsonConvert.SerializeObject(_localQueue);
            }

            System.IO.File.WriteAllText(_backupPath, jsonQueue);

            System.Console.WriteLine($"RequestQueue {_name} backuped {jsonQueue.Length}");
        }

        public  void Restore()
        {
            System.Console.WriteLine("RequestQueue " + _name + " start restoring...");

            if (!System.IO.File.Exists(_backupPath))
            {
                System.Console.WriteLine("RequestQueue " + _name + " backup not exists...");
                return;
            }

            try
            {
                var jsonQueue = System.IO.File.ReadAllText(_backupPath);
                var queue = JsonConvert.DeserializeObject<List<RequestQueueItem<T>>>(jsonQueue);

                object o;
                if (Xamarin.Forms.Application.Current.Properties.TryGetValue("RequestQueue_" + _name + "_Id", out o))
                {
                    _lastId = (long)o - 1;
                }
                else
                    _lastId = 0;

                foreach (var item in queue.Where(t => { return t.Id >= _lastId; }).OrderBy(t => { return t.Id; }))
                    Send(item.Item);

                System.Console.WriteLine($"RequestQueue {_name} restored {queue.Count}");

            }
            catch (Exception e)
            {
                System.Console.WriteLine("RequestQueue " + _name + " FAILS restored " + e.Message );
            }
        }

        public void BackupTask()
        {
            while (true)
            {
                System.Threading.Tasks.Task.Delay(_backupInterval).Wait();

                if (_interval == -1)
                    return;

                Backup();
            }
        }

        public void Start()
        {
            _requestTask = Task.Run(() => { RequestTask(); });
            _backupTask = Task.Run(() => { BackupTask(); });
        }

        public void Stop()
        {
            _interval = -1;

            Task.WaitAll(_requestTask, _backupTask);

            Backup();
        }

        public void RequestTask()
        {
            while (true)
            {
                if (OnRequestList != null)
                {
                    try
                    {
                        var packet = new List<T>(_packetSize + 1);
                        long lastId = 0;

                        lock (_lock)
                        {
                            foreach (var item in _localQueue.Take(_packetSize).OrderBy(t => { return t.Id; }).Where(t => t.Id > _currentId))
                            {
                                packet.Add(item.Item);
                                lastId = item.Id;
                            }
                        }

                        if (packet.Count > 0)
                        {
                            var result = OnRequestList.Invoke(packet);

                            if (result)
                                lock (_lock)
                                {
                                    foreach (var item in packet)
                                    {
                                        _localQueue.RemoveAll(t => { return t.Id <= lastId; });
                                    }

                                    _currentId = lastId;
                                }

                        }

                    }
                    catch (Exception a)
                    {
                        System.Console.WriteLine("RequestTask error " + a.ToString());

                    }
                }

                // общее время цикла рекуеста
                if (_interval == -1)
                    return;

                System.Threading.Tasks.Task.Delay(_interval).Wait();
            }
        }
    }

    class AppBackgroundTasks
    {
        static Task _commandsQueueTask;

        static int _requestLocationInterval;
        static int _requestLocationSendInterval;
        static int _requestLocationPacketSize;
        static Task _requestLocationTask;

        const int _backupLocationInterval = 30000;
        const int _locationQueueCapacity = 2000;
        
        public static void StartCommandsQueue()
        {
            _commandsQueueTask = Task.Run(() => CommandsQueueTask());
        }

        public static void CommandsQueueTask()
        {
            while (true)
            {
                try
                {
                    var deviceCommand = WebServices.GetDeviceCommand().Result;

                    if (deviceCommand != null)
                    {
                        var deviceCommandComplete = new DeviceCommandComplete()
                        {
                            CommandId = deviceCommand.CommandId,
                            UtcReceiveDate = DateTime.UtcNow
                        };

                        switch (deviceCommand.DeviceCommandType)
                        {
                            case DeviceCommandType.Reload:
                                {
                                    ((MainPage)Xamarin.Forms.Application.Current.MainPage).ReloadMainPage();
                                }
                                break;

                            case DeviceCommandType.LocationTracking:
                                {
                                    var param = JsonConvert.DeserializeObject<DeviceCommandLocationTrackingData>(deviceCommand.CommandData);

                                    StartTracking
                                        (
                                        param.RequestLocationInterval,
                                        param.SendLocationInterval,
                                        param.SendMaximumLocationPacket
                                        );
                                }
                                break;

                            case DeviceCommandType.StopLocationTracking:
                                {
                                    StopTracking();
                                }
                                break;

                            case DeviceCommandType.Relogin:
                                {
                                    ((MainPage)Xamarin.Forms.Application.Current.MainPage).Relogin();
                                }
                                break;

                            case DeviceCommandType.Redirect:
                                {
                                    var param = JsonConvert.DeserializeObject<DeviceCommandRedirectData>(deviceCommand.CommandData);
                                    ((MainPage)Xamarin.Forms.Application.Current.MainPage).Redirect(param.RedirectAction);
                                }
                                break;

                            // show notify

                            case DeviceCommandType.ShowNotify:
                                {
                                    var param = JsonConvert.DeserializeObject<DeviceCommandNotifyData>(deviceCommand.CommandData);
                                    MainThread.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(param.Title, param.Notify, "OK"));
                                }
                                break;
                        }

                        deviceCommandComplete.UtcCompleteDate = DateTime.UtcNow;

                        System.Threading.Tasks.Task.Run(() => WebServices.DeviceCommandComplete(deviceCommandComplete));

                        System.Threading.Tasks.Task.Delay(deviceCommand.CheckTimeout).Wait();
                    }
                    else
                    {
                        System.Threading.Tasks.Task.Delay(AppSettings.CommandsRequestPeriod).Wait();
                    }
                }
                catch (Exception a)
                {
                    System.Threading.Tasks.Task.Delay(AppSettings.CommandsRequestPeriod).Wait();
                    System.Console.WriteLine("CommandsQueue Exception: " + a.ToString());
                }
            }
        }

        public static bool TrackLocationRequest(List<DeviceLocation> deviceLocations)
        {
            return WebServices.TrackDeviceLocation(deviceLocations).Result;
        }

        public static void StartTracking(int requestInterval, int sendInterval, int packetSize)
        {
            if (_requestLocationTask != null)
                return;

            _requestLocationInterval = requestInterval;
            _requestLocationSendInterval = sendInterval;
            _requestLocationPacketSize = packetSize;

            _requestLocationTask = Task.Run(() => LocationTrackingTask());
        }

        public static void StopTracking()
        {
            try {
                Geo.StopTracking(); 
                _requestLocationInterval = -1;

                if (_requestLocationTask != null)
                    if(_requestLocationTask.Status == TaskStatus.Running)
                        _requestLocationTask.Wait();

                _requestLocationTask = null;
            }
            catch { }
        }

        public static void LocationTrackingTask()
        {
            var request = new RequestQueue<DeviceLocation>("LocationTracking", _locationQueueCapacity, _requestLocationSendInterval, _requestLocationPacketSize, "LocationTracking.Backup", _backupLocationInterval);

            request.OnRequestList = TrackLocationRequest;
            request.Restore();
            request.Start();

            while (true)
            {
                var startTicks = DateTime.Now.Ticks;

                try
                {
                    var location = Geo.GetCurrentLocation(_requestLocationInterval).Result;

                    if (location !=null)
                        request.Send(location);
                    else
                        if(Geo.Disabled)
                        {
                            System.Console.WriteLine("LocationTracking stopped");

                            _requestLocationTask = null;
                            break;
                        }

                }
                catch (Exception a)
                {
                    System.Console.WriteLine("LocationTracking Exception: " + a.ToString());
                }

                if (_requestLocationInterval == -1)
                {
                    request.Stop();
                    return;
                }

                if (_requestLocationInterval - (int)((DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond) > 100)
                    System.Threading.Tasks.Task.Delay(_requestLocationInterval).Wait();
            }
      }
    }
}
