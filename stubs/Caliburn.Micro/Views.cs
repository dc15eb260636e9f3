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

        public static string LocateTypeNameForModelType(Type modelType)
        {
            var name = modelType.FullName;
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);
            return name.Replace(".ViewModels.", ".Views.").Replace("ViewModel", "View");
        }

        public static Type LocateTypeForModelType(Type modelType)
        {
            for (var type = modelType; type != null && type != typeof(object); type = type.BaseType)
            {
                var viewName = LocateTypeNameForModelType(type);
                var found = AssemblySource.Concat(new[] { type.Assembly })
                    .Select(a => a.GetType(viewName)).FirstOrDefault(t => t != null);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static UIElement LocateForModel(object model)
        {
            var viewType = LocateTypeForModelType(model.GetType());
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + model.GetType() };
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
                var sides = part.Split('=');
                var eventName = sides[0].Trim().Trim('[', ']').Replace("Event", "").Trim();
                var action = sides[1].Trim().Trim('[', ']').Replace("Action", "").Trim();
                var methodName = action.Split('(')[0].Trim();
                var parameters = action.Contains("(") ? action.Split('(')[1].TrimEnd(')').Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray() : new string[0];
                var eventInfo = d.GetType().GetEvent(eventName);
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType,
                    new MessageTarget { Element = (FrameworkElement)d, Method = methodName, Parameters = parameters },
                    typeof(MessageTarget).GetMethod(nameof(MessageTarget.Handle)));
                eventInfo.AddEventHandler(d, handler);
            }
        }

        private class MessageTarget
        {
            public FrameworkElement Element;
            public string Method;
            public string[] Parameters;

            public void Handle(object sender, EventArgs args)
            {
                var target = Element.DataContext;
                var method = target?.GetType().GetMethod(Method);
                if (method == null)
                    return;
                var context = new ActionExecutionContext { Source = Element, Target = target, EventArgs = args };
                var values = Parameters.Select(p =>
                    p == "$executionContext" ? context :
                    p == "$eventArgs" ? args :
                    p == "$source" ? Element :
                    p == "$dataContext" ? Element.DataContext : (object)p).ToArray();
                method.Invoke(target, values);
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
                BindButtons(element, viewModel);
                if (viewModel is ViewAware aware)
                {
                    aware.AttachView(view);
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
                        button.Click += (s, e) => method.Invoke(viewModel, null);
                }
                if (!(child is ContentControl content && content.Content is Screen))
                    BindButtons(child, viewModel);
            }
        }
    }

    /// <summary>Shows the view of a view model inside ContentControls bound to a screen.</summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, (d, e) =>
            {
                if (d is ContentControl host)
                {
                    if (e.NewValue == null) { host.Content = null; return; }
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
            if (isDialog && Application.Current?.MainWindow != null && Application.Current.MainWindow != window && Application.Current.MainWindow.IsLoaded)
                window.Owner = Application.Current.MainWindow;
            ViewModelBinder.Bind(rootModel, window);
            if (view != window)
                ViewModelBinder.Bind(rootModel, view);
            if (rootModel is IHaveDisplayName named && string.IsNullOrEmpty(window.Title))
                window.SetBinding(Window.TitleProperty, nameof(IHaveDisplayName.DisplayName));
            foreach (var setting in settings ?? new Dictionary<string, object>())
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
            if (rootModel is Screen screen)
            {
                screen.CloseWindow = result =>
                {
                    screen.CloseWindow = null;
                    if (isDialog && result.HasValue)
                        window.DialogResult = result;
                    else
                        window.Close();
                };
                window.Closed += (s, e) =>
                {
                    screen.CloseWindow = null;
                    screen.Deactivate(true);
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
