// Stand-in for UnityEngine's AndroidJavaObject and AndroidJavaClass (the engine's bridge to Java; not rebuilt): no Java
// here. The calls the game makes to read the free disk space answer from this machine: android.os.Environment
// .getDataDirectory() is the data folder (Application.persistentDataPath), java.io.File.getAbsolutePath() its path,
// android.os.StatFs the free space of that drive in 4096-byte blocks, and android.os.Build$VERSION.SDK_INT the API level
// of the devices the game was made for (28). The local-notification plugin (com.zeljkosassets.notifications.Notifier) keeps
// the device's pending notices: sendNotification(title, message, delay seconds, id) adds one to ScheduledNotifications and
// cancelAllNotifications removes them all. Any other class or method is plain: the call is logged and answers the
// default value.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private const int BLOCK_SIZE = 4096;
        private const int SDK_INT = 28;

        private const string NOTIFIER = "com.zeljkosassets.notifications.Notifier";

        /// <summary>The notices scheduled through the notification plugin and not cancelled (the device's pending notifications).</summary>
        public static readonly System.Collections.Generic.List<AndroidScheduledNotification> ScheduledNotifications = new System.Collections.Generic.List<AndroidScheduledNotification>();

        private readonly string className;
        private readonly object[] constructorArgs;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            constructorArgs = args ?? new object[0];
        }

        public T Call<T>(string methodName, params object[] args)
        {
            switch (className + "." + methodName)
            {
                case "java.io.File.getAbsolutePath":
                    return (T)(object)Convert.ToString(constructorArgs[0]);
                case "android.os.StatFs.getBlockSize":
                    return (T)(object)BLOCK_SIZE;
                case "android.os.StatFs.getBlockSizeLong":
                    return (T)(object)(long)BLOCK_SIZE;
                case "android.os.StatFs.getAvailableBlocks":
                    return (T)(object)(int)Math.Min(int.MaxValue, FreeBytes() / BLOCK_SIZE);
                case "android.os.StatFs.getAvailableBlocksLong":
                    return (T)(object)(FreeBytes() / BLOCK_SIZE);
            }
            return Plain<T>(methodName, args);
        }

        public void Call(string methodName, params object[] args)
        {
            Plain<object>(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "android.os.Environment" && methodName == "getDataDirectory")
            {
                return (T)(object)new AndroidJavaObject("java.io.File", Application.persistentDataPath);
            }
            return Plain<T>(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Plain<object>(methodName, args);
            if (className == NOTIFIER && methodName == "sendNotification")
            {
                ScheduledNotifications.Add(new AndroidScheduledNotification
                {
                    Title = Convert.ToString(args[0]),
                    Message = Convert.ToString(args[1]),
                    DelaySeconds = double.Parse(Convert.ToString(args[2])),
                    Id = Convert.ToString(args[3])
                });
            }
            else if (className == NOTIFIER && methodName == "cancelAllNotifications")
            {
                ScheduledNotifications.Clear();
            }
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "android.os.Build$VERSION" && fieldName == "SDK_INT")
            {
                return (T)(object)SDK_INT;
            }
            return Plain<T>(fieldName, null);
        }

        public T Get<T>(string fieldName)
        {
            return Plain<T>(fieldName, null);
        }

        public void Dispose()
        {
        }

        /// <summary>Free bytes of the drive holding the file's path (the first constructor argument).</summary>
        private long FreeBytes()
        {
            string path = Path.GetFullPath(Convert.ToString(constructorArgs[0]));
            Directory.CreateDirectory(path);
            DriveInfo drive = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                string root = d.RootDirectory.FullName;
                if (d.IsReady && path.StartsWith(root, StringComparison.Ordinal) && (drive == null || root.Length > drive.RootDirectory.FullName.Length))
                {
                    drive = d;
                }
            }
            return drive != null ? drive.AvailableFreeSpace : new DriveInfo(Path.GetPathRoot(path)).AvailableFreeSpace;
        }

        private T Plain<T>(string member, object[] args)
        {
            Debug.Log("[AndroidJava] " + className + "." + member + "(" + (args != null ? string.Join(", ", args) : string.Empty) + ") - no Java here");
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    /// <summary>A notice the game scheduled on the device: shown DelaySeconds after it was sent.</summary>
    public sealed class AndroidScheduledNotification
    {
        public string Title;
        public string Message;
        public double DelaySeconds;
        public string Id;
    }
}
