// Stand-in for Caliburn.Micro 3.x: finding the view of a view model (…ViewModels.XViewModel →
// …Views.XView), binding it (DataContext, buttons named after methods, Message.Attach) and the
// window manager that shows it. Uses WPF, so it runs on Windows only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    public class ActionExecutionContext
    {
        public object Source { get; set; }
        public object View { get; set; }
        public object Target { get; set; }
        public EventArgs EventArgs { get; set; }
    }

    public static class ViewLocator
    {
        public static readonly List<Assembly> AssemblySource = new List<Assembly>();

        /// <summary>The view's full name for a view model's full name.</summary>
        public static string LocateTypeNameForModelName(string modelName)
        {
            var name = modelName;
            var tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }
            return name.Replace(".ViewModels.", ".Views.").Replace("ViewModel", "View");
        }

        public static Type LocateTypeForModelType(Type modelType)
        {
            for (var type = modelType; type != null && type != typeof(object); type = type.BaseType)
            {
                var viewName = LocateTypeNameForModelName(type.FullName);
                var found = AssemblySource.Concat(new[] { type.Assembly })
                    .Select(a => a.GetType(viewName)).FirstOrDefault(t => t != null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static UIElement LocateForModel(object model)
        {
            // Each call builds a new view; Caliburn first reuses the view that a view-aware model
            // already holds.
            var viewType = LocateTypeForModelType(model.GetType());
            if (viewType == null)
            {
                return new TextBlock { Text = "Cannot find view for " + model.GetType() };
            }
            return (UIElement)Activator.CreateInstance(viewType);
        }
    }

    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        // "[Event KeyDown] = [Action KeyDownAction($executionContext)]", several split by ';'.
        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (var part in ((string)e.NewValue ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A part without '=' throws at sides[1]; Caliburn also accepts a bare action and
                // gives it the element's default event, such as Click for a button.
                var sides = part.Split(new[] { '=' }, 2);
                var eventName = WithoutKeyword(sides[0], "Event");
                var action = WithoutKeyword(sides[1], "Action");
                var methodName = action.Split('(')[0].Trim();
                var parameters = action.Contains("(") ? action.Split('(')[1].TrimEnd(')').Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray() : new string[0];
                var eventInfo = d.GetType().GetEvent(eventName);
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType,
                    new MessageTarget { Element = (FrameworkElement)d, Method = methodName, Parameters = parameters },
                    typeof(MessageTarget).GetMethod(nameof(MessageTarget.Handle)));
                eventInfo.AddEventHandler(d, handler);
            }
        }

        // "[Action PrimaryAction($dataContext)]" → "PrimaryAction($dataContext)": only the leading keyword goes.
        private static string WithoutKeyword(string side, string keyword)
        {
            var text = side.Trim().Trim('[', ']').Trim();
            return text.StartsWith(keyword + " ") ? text.Substring(keyword.Length).Trim() : text;
        }

        private class MessageTarget
        {
            public FrameworkElement Element;
            public string Method;
            public string[] Parameters;

            // As in Caliburn, the action goes to the nearest data context up the tree that has the
            // method, so a button inside a list item calls the view model of the list's view.
            public void Handle(object sender, EventArgs args)
            {
                var context = new ActionExecutionContext { Source = Element, EventArgs = args };
                // Any other word is passed on as literal text, so $view, $this and element
                // references such as name.Text stay unresolved, unlike in Caliburn.
                var values = Parameters.Select(p =>
                    p == "$executionContext" ? context :
                    p == "$eventArgs" ? args :
                    p == "$source" ? Element :
                    p == "$dataContext" ? Element.DataContext : (object)p.Trim('\'', '"')).ToArray();
                for (DependencyObject node = Element; node != null; node = Parent(node))
                {
                    var target = (node as FrameworkElement)?.DataContext;
                    var method = target?.GetType().GetMethods().FirstOrDefault(m => m.Name == Method
                        && m.GetParameters().Length >= values.Length
                        && m.GetParameters().Count(p => !p.IsOptional) <= values.Length);
                    if (method == null)
                    {
                        continue;
                    }
                    context.Target = target;
                    context.View = node;
                    // No CanX guard is checked, here or for the named buttons; Caliburn disables
                    // the element and skips the call while the guard is false.
                    method.Invoke(target, method.GetParameters().Select((p, i) =>
                        i >= values.Length ? DefaultOf(p) : Convert(values[i], p.ParameterType)).ToArray());
                    return;
                }
            }

            private static DependencyObject Parent(DependencyObject node)
            {
                return node is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node)
                    : LogicalTreeHelper.GetParent(node);
            }

            // Parameters left out take their declared defaults (an enum default may come as its number).
            private static object DefaultOf(ParameterInfo parameter)
            {
                var value = parameter.DefaultValue;
                var type = parameter.ParameterType;
                if (value == null || value is DBNull || value == Type.Missing)
                {
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                }
                return type.IsEnum && !type.IsInstanceOfType(value) ? Enum.ToObject(type, value) : value;
            }

            // Literal parameters arrive as text: 'key', True, 3, or an enum member name.
            private static object Convert(object value, Type type)
            {
                if (!(value is string text) || type.IsAssignableFrom(typeof(string)))
                {
                    return value;
                }
                return type.IsEnum ? Enum.Parse(type, text) : System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view)
        {
            if (view is FrameworkElement element)
            {
                element.DataContext = viewModel;
                // Only named buttons get a convention; Caliburn also binds elements named after
                // properties, such as a TextBox to a string property.
                BindButtons(element, viewModel);
                if (viewModel is ViewAware aware)
                {
                    aware.AttachView(view);
                    // This runs on every Loaded and never for a view that had already loaded when
                    // bound; Caliburn runs its loaded hook once, and at once if the view is
                    // already loaded.
                    element.Loaded += (s, e) => aware.ViewLoaded(view);
                }
            }
        }

        // Buttons whose x:Name is a method of the view model call it when clicked.
        private static void BindButtons(DependencyObject root, object viewModel)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                if (child is ButtonBase button && !string.IsNullOrEmpty(button.Name) && button.Command == null)
                {
                    var method = viewModel.GetType().GetMethod(button.Name, Type.EmptyTypes);
                    if (method != null)
                    {
                        button.Click += (s, e) => method.Invoke(viewModel, null);
                    }
                }
                // A host of another view model (cal:View.Model) holds a view bound to that model.
                if (!(child is ContentControl content && content.Content is Screen)
                    && child.ReadLocalValue(View.ModelProperty) == DependencyProperty.UnsetValue)
                {
                    BindButtons(child, viewModel);
                }
            }
        }
    }

    /// <summary>Shows the view of a view model inside ContentControls bound to a screen.</summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, (d, e) =>
            {
                // Hosts other than a ContentControl are left alone; Caliburn sets whatever content
                // property the host declares.
                if (d is ContentControl host)
                {
                    if (e.NewValue == null)
                    {
                        host.Content = null;
                        return;
                    }
                    var view = ViewLocator.LocateForModel(e.NewValue);
                    ViewModelBinder.Bind(e.NewValue, view);
                    host.Content = view;
                }
            }));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);
    }

    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, settings);
            return window.ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, settings).Show();
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel);
            var window = view as Window ?? new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            // Only dialogs get an owner, and only the main window; Caliburn picks the active
            // window, else a shown main window, and also sets an owner on windows it builds around
            // a view.
            if (isDialog && Application.Current?.MainWindow != null && Application.Current.MainWindow != window && Application.Current.MainWindow.IsLoaded)
            {
                window.Owner = Application.Current.MainWindow;
            }
            // The view is bound once; a window that only wraps it just shares its data context.
            ViewModelBinder.Bind(rootModel, view);
            window.DataContext = rootModel;
            if (rootModel is IHaveDisplayName named && string.IsNullOrEmpty(window.Title))
            {
                window.SetBinding(Window.TitleProperty, nameof(IHaveDisplayName.DisplayName));
            }
            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
            }
            if (rootModel is Screen screen)
            {
                screen.CloseWindow = result =>
                {
                    screen.CloseWindow = null;
                    if (isDialog && result.HasValue)
                    {
                        window.DialogResult = result;
                    }
                    else
                    {
                        window.Close();
                    }
                };
                window.Closed += (s, e) =>
                {
                    screen.CloseWindow = null;
                    screen.Deactivate(true);
                };
            }
            // As in Caliburn, a model that guards its close keeps its window open unless it answers true.
            if (rootModel is IGuardClose guard)
            {
                window.Closing += (s, e) =>
                {
                    e.Cancel = true;
                    // An answer given after this handler returns changes nothing, and the window
                    // stays open; Caliburn closes the window at that point if the answer is true.
                    guard.CanClose(canClose => e.Cancel = !canClose);
                };
            }
            (rootModel as IActivate)?.Activate();
            return window;
        }
    }

    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }
}
