// Stand-in for React Native for Windows' host (ReactApplication, ReactNativeHost, ReactRootView).
// The host builds every registered package and plays React Native's JavaScript side: it reads the
// console's messages (stubs/Host/HostConsole.cs) and writes what goes back to JavaScript.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.ReactNative.Managed;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Microsoft.ReactNative
{
    public class ReactApplication : Application
    {
        public ReactNativeHost Host { get; } = new ReactNativeHost();

        public IList<IReactPackageProvider> PackageProviders => Host.PackageProviders;

        protected override void OnLaunched(LaunchActivatedEventArgs e) => ShowFrame();

        protected override void OnActivated(IActivatedEventArgs e) => ShowFrame();

        /// <summary>
        /// The window's content is a frame that the app navigates to its page.
        /// </summary>
        private static void ShowFrame()
        {
            Window.Current.Content ??= new Frame();
            Window.Current.Activate();
        }
    }

    public sealed class ReactRootView : FrameworkElement
    {
        private ReactNativeHost host;

        public bool IsPerspectiveEnabled { get; set; }

        /// <summary>
        /// Giving the view its host starts the React instance.
        /// </summary>
        public ReactNativeHost ReactNativeHost
        {
            get => host;
            set
            {
                host = value;
                host.Start();
            }
        }
    }

    public sealed class ReactNativeHost : IReactContext
    {
        /// <summary>
        /// How long the host waits after the end of input and the last reply, for events that
        /// come a little later (a map's final onChange, say).
        /// </summary>
        private static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(1000);

        private readonly Dictionary<string, Dictionary<string, (MethodReturnType ReturnType, MethodDelegate Method)>> modules = new Dictionary<string, Dictionary<string, (MethodReturnType, MethodDelegate)>>();
        private readonly Dictionary<string, IViewManager> viewManagers = new Dictionary<string, IViewManager>();
        private readonly ConcurrentDictionary<long, (FrameworkElement View, IViewManager Manager)> views = new ConcurrentDictionary<long, (FrameworkElement, IViewManager)>();
        private int pending;
        private bool started;

        public IList<IReactPackageProvider> PackageProviders { get; } = new List<IReactPackageProvider>();

        internal void Start()
        {
            if (started)
            {
                return;
            }
            started = true;
            var package = new PackageBuilder();
            foreach (var provider in PackageProviders)
            {
                provider.CreatePackage(package);
            }
            foreach (var (name, moduleProvider) in package.Modules)
            {
                var module = new ModuleBuilder();
                moduleProvider(module);
                modules[name] = module.Methods;
                module.Initializers.ForEach(initializer => initializer(this));
            }
            foreach (var viewManager in package.ViewManagers.Select(provider => provider()).Append(new CoreViewManager("RCTView")))
            {
                if (viewManager is IAttributedViewManager attributed)
                {
                    attributed.ReactContext = new ReactContext(this);
                }
                viewManagers[viewManager.Name] = viewManager;
            }
            new Thread(ReadConsole) { IsBackground = true, Name = "console" }.Start();
        }

        /// <summary>
        /// Real React Native for Windows hands this to the named emitter in the JavaScript runtime;
        /// this stub has no runtime and writes the event as a JSON line to HostConsole instead.
        /// </summary>
        public void EmitJSEvent(string eventEmitterName, string eventName, JSValueArgWriter paramsArgWriter)
        {
            HostConsole.Write(new JObject { ["emit"] = eventName, ["emitter"] = eventEmitterName, ["data"] = Written(paramsArgWriter) });
        }

        /// <summary>
        /// Instead of sending the event to JavaScript through the UI manager, this stub writes it
        /// to HostConsole with the view's tag. A view it did not create is written with tag 0.
        /// </summary>
        public void DispatchEvent(FrameworkElement view, string eventName, JSValueArgWriter eventDataArgWriter)
        {
            var tag = views.FirstOrDefault(v => v.Value.View == view).Key;
            HostConsole.Write(new JObject { ["event"] = eventName, ["tag"] = tag, ["data"] = Written(eventDataArgWriter) });
        }

        private static JToken Written(JSValueArgWriter argWriter)
        {
            var writer = new JSValueTreeWriter();
            argWriter(writer);
            return writer.Result;
        }

        private void ReadConsole()
        {
            var dispatcher = CoreApplication.MainView.CoreWindow.Dispatcher;
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            string line;
            while ((line = HostConsole.In.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                try
                {
                    var message = JsonConvert.DeserializeObject<JObject>(line, settings);
                    dispatcher.Post(() => Handle(message));
                    dispatcher.WaitIdle();
                }
                catch (JsonException e)
                {
                    Error(e.Message);
                }
            }
            SpinWait.SpinUntil(() => Volatile.Read(ref pending) == 0, TimeSpan.FromSeconds(30));
            Thread.Sleep(Settle);
            Application.Current.Suspend().Wait(TimeSpan.FromSeconds(5));
            dispatcher.Stop();
        }

        private static void Error(string message) => HostConsole.Write(new JObject { ["error"] = message });

        private void Handle(JObject message)
        {
            var tag = (long?)message["tag"] ?? 0;
            var props = JSValue.FromJson(message["props"] ?? new JObject()).AsObject();
            switch ((string)message["type"])
            {
                case "call":
                    Call(message);
                    break;
                case "create" when viewManagers.TryGetValue((string)message["view"] ?? "", out var manager):
                    var view = manager.CreateView();
                    views[tag] = (view, manager);
                    (manager as IAttributedViewManager)?.UpdateProperties(view, props);
                    view.OnLoaded();
                    break;
                case "update" when views.TryGetValue(tag, out var target):
                    (target.Manager as IAttributedViewManager)?.UpdateProperties(target.View, props);
                    break;
                case "command" when views.TryGetValue(tag, out var target):
                    ((IAttributedViewManager)target.Manager).DispatchCommand(target.View, (string)message["command"], JSValue.FromJson(message["args"] ?? new JArray()));
                    break;
                case "addChild" or "removeChildAt" or "removeAllChildren" or "replaceChild" when views.TryGetValue((long?)message["parent"] ?? 0, out var parent):
                    Children(parent.View, (IViewManagerWithChildren)parent.Manager, message);
                    break;
                case "input" when message["tag"] == null:
                    HostConsole.Input((string)message["input"], message);
                    break;
                case "input" when views.TryGetValue(tag, out var target):
                    if (!target.View.RaiseInput((string)message["input"], message))
                    {
                        Error($"nothing at tag {tag} takes the input {message["input"]}");
                    }
                    break;
                default:
                    Error($"unknown message, view or tag: {message.ToString(Formatting.None)}");
                    break;
            }
        }

        private void Children(FrameworkElement parent, IViewManagerWithChildren manager, JObject message)
        {
            UIElement View(string key) => views[(long)message[key]].View;
            switch ((string)message["type"])
            {
                case "addChild":
                    manager.AddView(parent, View("child"), (long?)message["index"] ?? 0);
                    break;
                case "removeChildAt":
                    manager.RemoveChildAt(parent, (long?)message["index"] ?? 0);
                    break;
                case "removeAllChildren":
                    manager.RemoveAllChildren(parent);
                    break;
                default:
                    manager.ReplaceChild(parent, View("old"), View("new"));
                    break;
            }
        }

        /// <summary>
        /// A method call; one that answers is pending until its first answer.
        /// </summary>
        private void Call(JObject message)
        {
            if (!modules.TryGetValue((string)message["module"] ?? "", out var methods) || !methods.TryGetValue((string)message["method"] ?? "", out var method))
            {
                Error($"no method {message["module"]}.{message["method"]}");
                return;
            }
            var answers = method.ReturnType != MethodReturnType.Void;
            var settled = answers ? 0 : 1;
            if (answers)
            {
                Interlocked.Increment(ref pending);
            }
            MethodResultCallback Reply(string key) => writer =>
            {
                if (Interlocked.Exchange(ref settled, 1) == 0)
                {
                    HostConsole.Write(new JObject { ["reply"] = message["id"], [key] = ((JSValueTreeWriter)writer).Result });
                    Interlocked.Decrement(ref pending);
                }
            };
            try
            {
                // Unlike the real host, which takes arguments from the JavaScript runtime, this
                // stub reads them from the console message's args array and writes each answer
                // back as a reply line.
                method.Method(new JSValueTreeReader(JSValue.FromJson(message["args"] ?? new JArray())), new JSValueTreeWriter(), Reply("resolve"), Reply("reject"));
            }
            catch
            {
                if (Interlocked.Exchange(ref settled, 1) == 0)
                {
                    Interlocked.Decrement(ref pending);
                }
                throw;
            }
        }

        private sealed class PackageBuilder : IReactPackageBuilder
        {
            public readonly List<(string Name, ReactModuleProvider Provider)> Modules = new List<(string, ReactModuleProvider)>();
            public readonly List<ReactViewManagerProvider> ViewManagers = new List<ReactViewManagerProvider>();

            public void AddModule(string moduleName, ReactModuleProvider moduleProvider) => Modules.Add((moduleName, moduleProvider));

            public void AddViewManager(string viewManagerName, ReactViewManagerProvider viewManagerProvider) => ViewManagers.Add(viewManagerProvider);
        }

        private sealed class ModuleBuilder : IReactModuleBuilder
        {
            public readonly Dictionary<string, (MethodReturnType, MethodDelegate)> Methods = new Dictionary<string, (MethodReturnType, MethodDelegate)>();
            public readonly List<InitializerDelegate> Initializers = new List<InitializerDelegate>();

            public void AddMethod(string name, MethodReturnType returnType, MethodDelegate method) => Methods[name] = (returnType, method);

            public void AddInitializer(InitializerDelegate initializer) => Initializers.Add(initializer);
        }

        /// <summary>
        /// React Native's own plain view, which holds children (custom marker content, say).
        /// </summary>
        private sealed class CoreViewManager : IViewManager, IViewManagerWithChildren
        {
            public CoreViewManager(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public FrameworkElement CreateView() => new Canvas();

            public void AddView(FrameworkElement parent, UIElement child, long index) => ((Canvas)parent).Children.Insert((int)index, child);

            public void RemoveAllChildren(FrameworkElement parent) => ((Canvas)parent).Children.Clear();

            public void RemoveChildAt(FrameworkElement parent, long index) => ((Canvas)parent).Children.RemoveAt((int)index);

            public void ReplaceChild(FrameworkElement parent, UIElement oldChild, UIElement newChild)
            {
                var children = ((Canvas)parent).Children;
                children[children.IndexOf(oldChild)] = newChild;
            }
        }
    }
}
