// Stand-in for the Xamarin.Forms platform (what Forms.Init sets up on a phone): Device.PlatformServices
// and the system resources that Application needs. The main thread is whatever thread asks; timers and
// the animation ticker run on the thread pool; named font sizes are a phone's, in points.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    /// <summary>
    /// Init installs the services and registers SystemResources, so it must run before any
    /// Application is created. The services report a dark theme and hash strings as uppercase hex
    /// MD5 of their UTF-8 bytes. A timer stops once its callback returns false.
    /// </summary>
    public static class Platform
    {
        public static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<SystemResources>();
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => "Terminal";
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new PoolTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));
    }

    class PoolTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 0, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
