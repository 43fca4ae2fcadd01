// Stand-in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res:
// contexts (answered by StandIn.Device), intents, package enums, assets and resources read from
// the app's Assets and Resources folders in the output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string NotificationService = "notification";
        public const string SensorService = "sensor";
        public const string WifiService = "wifi";
        public const string BluetoothService = "bluetooth";

        public abstract Context ApplicationContext { get; }
        public abstract string PackageName { get; }
        public abstract AssetManager Assets { get; }
        public abstract Resources Resources { get; }
        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract void StartActivity(Intent intent);
        public abstract Permission CheckSelfPermission(string permission);

        // No broadcast reaches a registered receiver, and the device has no service of the app to bind.
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => null;
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) { }
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => false;
        public virtual bool StopService(Intent service) => false;
        public virtual void UnbindService(IServiceConnection conn) { }
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual void SendBroadcast(Intent intent) { }
        public PackageManager PackageManager { get; } = new PackageManager();
    }

    public class ContextWrapper : Context
    {
        Context baseContext;

        protected ContextWrapper() { }

        public ContextWrapper(Context @base) { baseContext = @base; }

        protected virtual void AttachBaseContext(Context @base) { baseContext = @base; }

        // A component the code creates itself is given the application context, as the device
        // does for the components it starts.
        public Context BaseContext => baseContext ?? Android.App.Application.Context;

        public override Context ApplicationContext => BaseContext.ApplicationContext;
        public override string PackageName => BaseContext.PackageName;
        public override AssetManager Assets => BaseContext.Assets;
        public override Resources Resources => BaseContext.Resources;
        public override Java.Lang.Object GetSystemService(string name) => BaseContext.GetSystemService(name);
        public override void StartActivity(Intent intent) => BaseContext.StartActivity(intent);
        public override Permission CheckSelfPermission(string permission) => BaseContext.CheckSelfPermission(permission);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        /// <summary>
        /// The context is ignored, and Component stays null. Android builds Component from the
        /// context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        /// <summary>The class an explicit intent names.</summary>
        public Type ComponentType { get; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }

        public string GetStringExtra(string name) => Extras.GetString(name);

        public Intent SetAction(string action) { Action = action; return this; }

        public ComponentName Component { get; private set; }

        public Intent SetComponent(ComponentName component) { Component = component; return this; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public ICollection<string> Categories { get; } = new HashSet<string>();

        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        // Extras other than strings are never put by the code: a missing extra gives the default.
        public int GetIntExtra(string name, int defaultValue) => defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => null;
        public Java.Lang.Object GetParcelableExtra(string name, Java.Lang.Class clazz) => null;
        public Android.OS.IParcelable[] GetParcelableArrayExtra(string name) => null;
        public Java.Lang.Object[] GetParcelableArrayExtra(string name, Java.Lang.Class clazz) => null;
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1,
        Mnc = 0x2,
        Locale = 0x4,
        Touchscreen = 0x8,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Navigation = 0x40,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
        LayoutDirection = 0x2000,
        ColorMode = 0x4000,
        FontScale = 0x40000000,
    }
}

namespace Android.Content.Res
{
    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
            Length = new FileInfo(path).Length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset => 0;
        public long Length { get; }

        /// <summary>
        /// Nothing is closed in this stub, whereas Android's closes the underlying file descriptor.
        /// </summary>
        public void Close() { }
    }

    /// <summary>The app's assets: the files under Assets in the output folder.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Assets");

        static string Find(string fileName)
        {
            string path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return path;
        }

        public AssetFileDescriptor OpenFd(string fileName) => new AssetFileDescriptor(Find(fileName));

        public Stream Open(string fileName) => File.OpenRead(Find(fileName));
    }

    /// <summary>The app's resources: ids from its Resource class, values from Resources/values.</summary>
    public sealed class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The display of the device the app runs on.</summary>
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics
        {
            WidthPixels = StandIn.Device.Current.DisplayWidth,
            HeightPixels = StandIn.Device.Current.DisplayHeight,
            Density = (float)StandIn.Device.Current.Density,
        };

        /// <summary>The platform's id of the search view's close button (android:id/search_close_btn).</summary>
        internal const int SearchCloseButtonId = 0x01020406;

        /// <summary>The id of a resource named "[package:]type/name", or of name with its type and package given apart; 0 when unknown.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            string package = defPackage, type = defType;
            int colon = name.IndexOf(':'), slash = name.IndexOf('/');
            if (colon >= 0)
                package = name.Substring(0, colon);
            if (slash >= 0)
            {
                type = name.Substring(colon + 1, slash - colon - 1);
                name = name.Substring(slash + 1);
            }
            if (type == null)
                return 0;
            // Of the platform's own resources, only search_close_btn is known here. Every other
            // android: name gives 0, where Android would find it.
            if (package == "android")
                return type == "id" && name == "search_close_btn" ? SearchCloseButtonId : 0;
            // The type is looked up with its first letter in upper case, so "string" and "id"
            // search the String and Id names of the app's Resource class.
            return Android.Runtime.ResourceIdManager.IdOf(char.ToUpperInvariant(type[0]) + type.Substring(1), name);
        }

        public string GetString(int id)
        {
            string name = Android.Runtime.ResourceIdManager.NameOf("String", id);
            string file = Path.Combine(Folder, "values", "strings.xml");
            // Only the default values folder is read, with no locale-qualified folder as Android
            // would choose. The element's text is also returned as written, without Android's
            // handling of escapes such as \n or \'.
            if (name != null && File.Exists(file))
            {
                foreach (var e in XDocument.Load(file).Root.Elements("string"))
                    if ((string)e.Attribute("name") == name)
                        return e.Value;
            }
            throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

    }
}
