// Stand-in for React Native for Windows' package and native-module surface
// (Microsoft.ReactNative, Microsoft.ReactNative.Managed): providers, builders, promises, the
// React context and the module attributes.
using System;
using Microsoft.ReactNative.Managed;
using Windows.UI.Xaml;

namespace Microsoft.ReactNative
{
    public delegate void MethodResultCallback(IJSValueWriter outputWriter);
    public delegate void MethodDelegate(IJSValueReader inputReader, IJSValueWriter outputWriter, MethodResultCallback resolve, MethodResultCallback reject);
    public delegate void InitializerDelegate(IReactContext reactContext);
    public delegate object ReactModuleProvider(IReactModuleBuilder moduleBuilder);
    public delegate IViewManager ReactViewManagerProvider();
    public delegate void JSValueArgWriter(IJSValueWriter writer);

    public enum MethodReturnType
    {
        Void,
        Callback,
        TwoCallbacks,
        Promise,
    }

    public interface IReactPackageProvider
    {
        void CreatePackage(IReactPackageBuilder packageBuilder);
    }

    public interface IReactPackageBuilder
    {
        void AddModule(string moduleName, ReactModuleProvider moduleProvider);
        void AddViewManager(string viewManagerName, ReactViewManagerProvider viewManagerProvider);
    }

    /// <summary>
    /// This builder takes only methods and initializers, while the real IReactModuleBuilder also
    /// has AddSyncMethod and AddConstantProvider, so synchronous methods and module constants
    /// cannot be registered through it.
    /// </summary>
    public interface IReactModuleBuilder
    {
        void AddMethod(string name, MethodReturnType returnType, MethodDelegate method);
        void AddInitializer(InitializerDelegate initializer);
    }

    /// <summary>
    /// Only event emission and view event dispatch are imitated here, whereas the real
    /// IReactContext also exposes Properties, Notifications, the UI and JS dispatchers and
    /// CallJSFunction.
    /// </summary>
    public interface IReactContext
    {
        void EmitJSEvent(string eventEmitterName, string eventName, JSValueArgWriter paramsArgWriter);
        void DispatchEvent(FrameworkElement view, string eventName, JSValueArgWriter eventDataArgWriter);
    }
}

namespace Microsoft.ReactNative.Managed
{
    public interface IReactContext : Microsoft.ReactNative.IReactContext
    {
    }

    public sealed class ReactContext
    {
        public ReactContext(Microsoft.ReactNative.IReactContext handle)
        {
            Handle = handle;
        }

        public Microsoft.ReactNative.IReactContext Handle { get; }

        public void EmitJSEvent<T>(string eventEmitterName, string eventName, T arg)
        {
            Handle.EmitJSEvent(eventEmitterName, eventName, writer => writer.WriteValue(arg));
        }

        public void DispatchEvent<T>(FrameworkElement view, string eventName, T arg)
        {
            Handle.DispatchEvent(view, eventName, writer => writer.WriteValue(arg));
        }
    }

    public sealed class ReactError
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }

    public interface IReactPromise<T>
    {
        void Resolve(T value);
        void Reject(ReactError error);
    }

    public sealed class ReactPromise<T> : IReactPromise<T>
    {
        private readonly IJSValueWriter writer;
        private readonly MethodResultCallback resolve;
        private readonly MethodResultCallback reject;

        public ReactPromise(IJSValueWriter writer, MethodResultCallback resolve, MethodResultCallback reject)
        {
            this.writer = writer;
            this.resolve = resolve;
            this.reject = reject;
        }

        public void Resolve(T value)
        {
            resolve(writer.WriteArgs(value));
        }

        /// <summary>
        /// JavaScript receives an error with code and message; the message falls back to the
        /// exception's.
        /// </summary>
        public void Reject(ReactError error)
        {
            writer.WriteArrayBegin();
            writer.WriteObjectBegin();
            writer.WriteObjectProperty("code", error.Code ?? "EUNSPECIFIED");
            writer.WriteObjectProperty("message", error.Message ?? error.Exception?.Message);
            writer.WriteObjectEnd();
            writer.WriteArrayEnd();
            reject(writer);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ReactModuleAttribute : Attribute
    {
        public ReactModuleAttribute(string moduleName = null)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReactMethodAttribute : Attribute
    {
        public ReactMethodAttribute(string methodName = null)
        {
            MethodName = methodName;
        }

        public string MethodName { get; }
    }
}
