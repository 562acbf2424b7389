// Stand-in for React Native for Windows' view managers (Microsoft.ReactNative,
// Microsoft.ReactNative.Managed): props, commands and events found by their attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.ReactNative.Managed;
using Windows.UI.Xaml;

namespace Microsoft.ReactNative
{
    public interface IViewManager
    {
        string Name { get; }
        FrameworkElement CreateView();
    }

    public interface IViewManagerWithChildren
    {
        void AddView(FrameworkElement parent, UIElement child, long index);
        void RemoveAllChildren(FrameworkElement parent);
        void RemoveChildAt(FrameworkElement parent, long index);
        void ReplaceChild(FrameworkElement parent, UIElement oldChild, UIElement newChild);
    }
}

namespace Microsoft.ReactNative.Managed
{
    public delegate void ViewManagerEvent<TFrameworkElement, TEventData>(TFrameworkElement view, TEventData eventData);

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ViewManagerPropertyAttribute : Attribute
    {
        public ViewManagerPropertyAttribute(string propertyName = null)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ViewManagerCommandAttribute : Attribute
    {
        public ViewManagerCommandAttribute(string commandName = null)
        {
            CommandName = commandName;
        }

        public string CommandName { get; }
    }

    public abstract class ViewManagerExportedEventAttribute : Attribute
    {
        protected ViewManagerExportedEventAttribute(string eventName, string callbackName)
        {
            EventName = eventName;
            CallbackName = callbackName;
        }

        public string EventName { get; }
        public string CallbackName { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ViewManagerExportedDirectEventTypeConstantAttribute : ViewManagerExportedEventAttribute
    {
        public ViewManagerExportedDirectEventTypeConstantAttribute(string eventName = null, string callbackName = null) : base(eventName, callbackName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ViewManagerExportedBubblingEventTypeConstantAttribute : ViewManagerExportedEventAttribute
    {
        public ViewManagerExportedBubblingEventTypeConstantAttribute(string eventName = null, string callbackName = null) : base(eventName, callbackName)
        {
        }
    }

    /// <summary>
    /// What the host asks of every attributed view manager, whatever its view type.
    /// </summary>
    internal interface IAttributedViewManager
    {
        ReactContext ReactContext { set; }
        void UpdateProperties(FrameworkElement view, IReadOnlyDictionary<string, JSValue> props);
        object DispatchCommand(FrameworkElement view, string commandName, JSValue commandArgs);
    }

    public abstract class AttributedViewManager<TFrameworkElement> : IViewManager, IAttributedViewManager where TFrameworkElement : FrameworkElement
    {
        /// <summary>
        /// Each exported event field gets a delegate that sends the event to JavaScript under its
        /// callback name, "on" and the field's name unless the attribute names it.
        /// </summary>
        protected AttributedViewManager()
        {
            foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var exported = field.GetCustomAttribute<ViewManagerExportedEventAttribute>();
                if (exported == null)
                {
                    continue;
                }
                var name = exported.CallbackName ?? "on" + char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1);
                var dataType = field.FieldType.GetGenericArguments()[1];
                var send = Delegate.CreateDelegate(field.FieldType, Activator.CreateInstance(typeof(EventSender<>).MakeGenericType(typeof(TFrameworkElement), dataType), this, name), "Send");
                field.SetValue(this, send);
            }
        }

        public ReactContext ReactContext { get; set; }

        public abstract string Name { get; }

        public virtual FrameworkElement CreateView() => Activator.CreateInstance<TFrameworkElement>();

        internal void DispatchEvent<TEventData>(TFrameworkElement view, string name, TEventData data) => ReactContext?.DispatchEvent(view, name, data);

        private sealed class EventSender<TEventData>
        {
            private readonly AttributedViewManager<TFrameworkElement> manager;
            private readonly string name;

            public EventSender(AttributedViewManager<TFrameworkElement> manager, string name)
            {
                this.manager = manager;
                this.name = name;
            }

            public void Send(TFrameworkElement view, TEventData data) => manager.DispatchEvent(view, name, data);
        }

        /// <summary>
        /// Sets each prop through the method whose ViewManagerProperty names it.
        /// </summary>
        void IAttributedViewManager.UpdateProperties(FrameworkElement view, IReadOnlyDictionary<string, JSValue> props)
        {
            foreach (var prop in props)
            {
                var setter = Methods<ViewManagerPropertyAttribute>(a => a.PropertyName).FirstOrDefault(m => m.Name == prop.Key).Method;
                setter?.Invoke(this, new[] { view, JSValueReader.Read(prop.Value, setter.GetParameters()[1].ParameterType) });
            }
        }

        object IAttributedViewManager.DispatchCommand(FrameworkElement view, string commandName, JSValue commandArgs)
        {
            var command = Methods<ViewManagerCommandAttribute>(a => a.CommandName).First(m => m.Name == commandName).Method;
            return command.Invoke(this, new[] { view, JSValueReader.Read(commandArgs, command.GetParameters()[1].ParameterType) });
        }

        private IEnumerable<(string Name, MethodInfo Method)> Methods<TAttribute>(Func<TAttribute, string> name) where TAttribute : Attribute
        {
            return GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Select(m => (Attribute: m.GetCustomAttribute<TAttribute>(), Method: m))
                .Where(m => m.Attribute != null)
                .Select(m => (name(m.Attribute) ?? m.Method.Name, m.Method));
        }
    }
}
