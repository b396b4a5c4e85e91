// Plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): element trees that hold values and fire their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum TrickleDown { NoTrickleDown, TrickleDown }
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IStyle { DisplayStyle display { get; set; } }

    public abstract class EventBase { }
    public class ClickEvent : EventBase { }
    public class ChangeEvent<T> : EventBase
    {
        public T newValue { get; internal set; }
    }

    public class VisualElement
    {
        private class Style : IStyle { public DisplayStyle display { get; set; } }
        private readonly List<VisualElement> children = new List<VisualElement>();
        private readonly Dictionary<Type, Delegate> callbacks = new Dictionary<Type, Delegate>();
        public string name;
        public VisualElement parent { get; private set; }
        public IStyle style { get; } = new Style();
        public bool enabledSelf { get; private set; } = true;
        public VisualElement contentContainer => this;

        public void Add(VisualElement child) { child.parent = this; children.Add(child); }
        public IEnumerable<VisualElement> Children() { return children; }
        public void SetEnabled(bool value) { enabledSelf = value; }
        public void RemoveFromHierarchy() { parent?.children.Remove(this); parent = null; }

        public void RegisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase
        {
            callbacks.TryGetValue(typeof(T), out Delegate d);
            callbacks[typeof(T)] = Delegate.Combine(d, callback);
        }
        public void UnregisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase
        {
            if (callbacks.TryGetValue(typeof(T), out Delegate d)) callbacks[typeof(T)] = Delegate.Remove(d, callback);
        }
        /// <summary>
        /// Only the target's own callbacks run, at once, so useTrickleDown has no effect; Unity
        /// queues the event and propagates it through the parents, trickling down and bubbling up.
        /// </summary>
        public void SendEvent(EventBase e)
        {
            if (callbacks.TryGetValue(e.GetType(), out Delegate d)) d?.DynamicInvoke(e);
            ExecuteDefaultAction(e);
        }
        protected virtual void ExecuteDefaultAction(EventBase evt) { }

        internal IEnumerable<VisualElement> SelfAndDescendants()
        {
            return new[] { this }.Concat(children.SelectMany(c => c.SelfAndDescendants()));
        }
    }

    public class TextElement : VisualElement { public string text; }
    public class Label : TextElement { }
    /// <summary>
    /// Add puts children straight into the ScrollView, which is its own contentContainer here;
    /// Unity's ScrollView adds them to an inner content container.
    /// </summary>
    public class ScrollView : VisualElement { }
    public class TemplateContainer : VisualElement { }

    public class Clickable
    {
        public event Action clicked;
        internal void Click() { clicked?.Invoke(); }
    }

    public class Button : TextElement
    {
        public Clickable clickable { get; } = new Clickable();
        protected override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is ClickEvent) clickable.Click();
        }
    }

    public class BaseField<T> : VisualElement
    {
        private T current;
        public T value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) return;
                ChangeEvent<T> e = new ChangeEvent<T> { newValue = value };
                current = value;
                SendEvent(e);
            }
        }
    }

    public class Toggle : BaseField<bool> { }
    public class DropdownField : BaseField<string> { public List<string> choices = new List<string>(); }

    // Unlike the engine's struct, this query can be enumerated, so LINQ's First() works on it.
    public class UQueryBuilder<T> : IEnumerable<T> where T : VisualElement
    {
        private readonly IEnumerable<T> matches;
        internal UQueryBuilder(IEnumerable<T> matches) { this.matches = matches; }
        public IEnumerator<T> GetEnumerator() { return matches.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // One overload each, so that calls such as Q("x", null) are not ambiguous.
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) { return e.Q<VisualElement>(name, className); }
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement { return e.Query<T>(name, className).FirstOrDefault(); }
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            // className is ignored, so matches go by type and name only; Unity also requires the
            // USS class.
            return new UQueryBuilder<T>(e.SelfAndDescendants().OfType<T>().Where(x => name == null || x.name == name));
        }
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this BaseField<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            control.RegisterCallback(callback);
            return true;
        }
    }

    // A UXML view; each Instantiate() builds a fresh tree of the elements it names.
    public class VisualTreeAsset : Object
    {
        private readonly XElement uxml;
        public VisualTreeAsset(string uxmlText) { uxml = XElement.Parse(uxmlText); }
        public TemplateContainer Instantiate()
        {
            TemplateContainer root = new TemplateContainer();
            foreach (XElement child in uxml.Elements()) root.Add(Build(child));
            return root;
        }
        private static VisualElement Build(XElement x)
        {
            VisualElement e = (VisualElement)Activator.CreateInstance(typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + x.Name.LocalName));
            e.name = (string)x.Attribute("name");
            if (e is TextElement t) t.text = (string)x.Attribute("text");
            if (e is DropdownField d)
            {
                d.choices = ((string)x.Attribute("choices") ?? "").Split(',').Where(c => c != "").ToList();
                d.value = (string)x.Attribute("value");
            }
            // Of the inline style only display:none is honoured; Unity applies every property in
            // the style attribute.
            if (((string)x.Attribute("style") ?? "").Replace(" ", "").Contains("display:none")) e.style.display = DisplayStyle.None;
            foreach (XElement child in x.Elements()) e.Add(Build(child));
            return e;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        private VisualElement root;
        public VisualTreeAsset visualTreeAsset;
        public VisualElement rootVisualElement => root ?? (root = visualTreeAsset?.Instantiate() ?? new VisualElement());
    }
}
