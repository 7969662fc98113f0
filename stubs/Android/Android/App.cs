// Stand-in for Android.App (Mono.Android): the application, activities, services and their manifest attributes, plus ActivityThread, which starts the app as Android does.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
    }

    /// <summary>
    /// The app process's context.
    /// </summary>
    public class Application : ContextWrapper
    {
        private static readonly Lazy<Application> Instance = new Lazy<Application>(() => new Application());

        public static Context Context => Instance.Value;
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StopSelf()
        {
            Context.StopSelf(this);
        }
    }

    public class Activity : ContextWrapper
    {
        public Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void Finish()
        {
            IsFinishing = true;
        }

        internal void PerformCreate(Bundle bundle)
        {
            OnCreate(bundle);
            OnStart();
            OnResume();
        }
    }

    /// <summary>
    /// Starts the app as Android would: makes the app's folder, sets the device (model, screen, notch), lets Firebase
    /// issue its token, creates the launcher activity on the main looper and calls OnCreate,
    /// OnStart and OnResume.
    /// </summary>
    public static class ActivityThread
    {
        public static Activity CurrentActivity { get; private set; }

        public static Activity Launch(Assembly app, string model, int widthPixels, int heightPixels, float density, bool notch)
        {
            var type = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (type == null)
                throw new InvalidOperationException("No activity with MainLauncher = true in " + app.GetName().Name);

            // The app's own folder exists from install on, as on Android.
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));

            Build.Model = model;
            var metrics = Resources.System.DisplayMetrics;
            metrics.WidthPixels = widthPixels;
            metrics.HeightPixels = heightPixels;
            metrics.Density = density;
            Window.HasNotch = notch;

            // The device's locale (a French tablet): on the main thread and as default for the others.
            var locale = CultureInfo.GetCultureInfo("fr-FR");
            CultureInfo.DefaultThreadCurrentCulture = locale;
            CultureInfo.DefaultThreadCurrentUICulture = locale;

            Firebase.Iid.FirebaseInstanceId.OnAppStart(Application.Context);

            return Looper.MainLooper.Send(() =>
            {
                CultureInfo.CurrentCulture = locale;
                CultureInfo.CurrentUICulture = locale;
                var activity = (Activity)Activator.CreateInstance(type);
                CurrentActivity = activity;
                activity.PerformCreate(null);
                return activity;
            });
        }

        /// <summary>
        /// Turns the device: swaps the screen's width and height and tells the activity, which
        /// declares it handles the change itself.
        /// </summary>
        public static void Rotate()
        {
            Looper.MainLooper.Send(() =>
            {
                var metrics = Resources.System.DisplayMetrics;
                (metrics.WidthPixels, metrics.HeightPixels) = (metrics.HeightPixels, metrics.WidthPixels);
                CurrentActivity?.OnConfigurationChanged(Resources.System.Configuration);
            });
        }
    }
}
