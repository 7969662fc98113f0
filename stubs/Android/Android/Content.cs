// Stand-in for Android.Content, .Content.Res and .Content.PM (Mono.Android): contexts, intents, resources and configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// An app environment. Starting a service creates the service type the intent names (or the
    /// one whose IntentFilter takes the intent's action), calls OnCreate the first time and
    /// OnStartCommand each time, on the main looper; stopping it calls OnDestroy.
    /// </summary>
    public abstract class Context
    {
        private static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        private static int _startId;

        public virtual Resources Resources => Resources.System;

        public ComponentName StartService(Intent service)
        {
            // Android 5.0 and later throw for an implicit service intent in apps targeting them,
            // but this stub looks up the service type whose IntentFilter lists the action.
            var type = service.ComponentType ?? FindServiceFor(service.Action);
            if (type == null)
                return null;

            Looper.MainLooper.Post(() =>
            {
                Service running;
                lock (RunningServices)
                    RunningServices.TryGetValue(type, out running);
                if (running == null)
                {
                    running = (Service)Activator.CreateInstance(type);
                    lock (RunningServices)
                        RunningServices[type] = running;
                    running.OnCreate();
                }
                running.OnStartCommand(service, StartCommandFlags.None, ++_startId);
            });
            return new ComponentName(type);
        }

        public bool StopService(Intent name)
        {
            var type = name.ComponentType ?? FindServiceFor(name.Action);
            Service running = null;
            lock (RunningServices)
            {
                if (type != null && RunningServices.TryGetValue(type, out running))
                    RunningServices.Remove(type);
            }
            if (running == null)
                return false;

            if (Looper.MainLooper.IsCurrentThread)
                running.OnDestroy();
            else
                Looper.MainLooper.Post(running.OnDestroy);
            return true;
        }

        /// <summary>
        /// Services running now (the device's "running services" list).
        /// </summary>
        public static IReadOnlyList<Service> GetRunningServices()
        {
            lock (RunningServices)
                return RunningServices.Values.ToList();
        }

        internal static void StopSelf(Service service)
        {
            lock (RunningServices)
            {
                if (!RunningServices.TryGetValue(service.GetType(), out var running) || running != service)
                    return;
                RunningServices.Remove(service.GetType());
            }
            Looper.MainLooper.Post(service.OnDestroy);
        }

        private static Type FindServiceFor(string action)
        {
            if (action == null)
                return null;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(SafeTypes)
                .FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && !t.IsAbstract &&
                    t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName
    {
        public ComponentName(Type type)
        {
            ClassName = type.FullName;
        }

        public string ClassName { get; }
    }

    /// <summary>
    /// A request to start a component: either an explicit type or an action, plus string extras.
    /// </summary>
    public class Intent
    {
        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// The package context is ignored and only the type is kept, while Android takes the
        /// component's package from it.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        internal Type ComponentType { get; }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value : null;
        }
    }
}

namespace Android.Content.Res
{
    using Android.Util;

    public enum Orientation
    {
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration
    {
        public Orientation Orientation { get; set; }
    }

    /// <summary>
    /// The device's resources: here, the display metrics and the configuration the device sets.
    /// </summary>
    public class Resources
    {
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// Fixed at 1920 by 1200 pixels and density 1.5 until ActivityThread.Launch overwrites
        /// them, while on Android these values come from the device.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1920, HeightPixels = 1200, Density = 1.5f };

        /// <summary>
        /// Only Orientation is filled in, derived from width against height, so a square screen
        /// reads as landscape, while Android's configuration carries many more fields set by the
        /// system.
        /// </summary>
        public Configuration Configuration => new Configuration
        {
            Orientation = DisplayMetrics.WidthPixels >= DisplayMetrics.HeightPixels ? Orientation.Landscape : Orientation.Portrait
        };
    }
}

namespace Android.Content.PM
{
    using System;

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}
