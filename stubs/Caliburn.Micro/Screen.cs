// Stand-in for Caliburn.Micro 3.x: screens, their activation and the conductors that hold
// them, written from the program's calls. Free of WPF types so that it loads under Mono.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    public interface IGuardClose
    {
        void CanClose(Action<bool> callback);
    }

    public interface IConductor
    {
        void ActivateItem(object item);
        void DeactivateItem(object item, bool close);
    }

    public class ViewAware : PropertyChangedBase
    {
        private readonly List<object> views = new List<object>();

        /// <summary>Called by the view binder when the view is attached.</summary>
        public virtual void AttachView(object view)
        {
            views.Add(view);
            OnViewAttached(view);
        }

        public object GetView() => views.LastOrDefault();

        protected virtual void OnViewAttached(object view) { }

        /// <summary>Called by the view binder when the view has loaded.</summary>
        public void ViewLoaded(object view) => OnViewLoaded(view);

        protected virtual void OnViewLoaded(object view) { }
    }

    public class Screen : ViewAware, IHaveDisplayName, IChild, IActivate, IDeactivate, IGuardClose
    {
        private string displayName;
        private bool isActive;

        public Screen()
        {
            displayName = GetType().FullName;
        }

        public object Parent { get; set; }

        public virtual string DisplayName
        {
            get => displayName;
            set { displayName = value; NotifyOfPropertyChange(); }
        }

        public bool IsActive
        {
            get => isActive;
            private set { isActive = value; NotifyOfPropertyChange(); }
        }

        public bool IsInitialized { get; private set; }

        /// <summary>Set by the window manager: closes the window that shows this screen.</summary>
        public Action<bool?> CloseWindow { get; set; }

        public event EventHandler Activated;

        public event EventHandler Deactivated;

        public void Activate()
        {
            if (IsActive)
            {
                return;
            }
            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }
            IsActive = true;
            OnActivate();
            // Handlers get EventArgs.Empty, not Caliburn's ActivationEventArgs with
            // WasInitialized.
            Activated?.Invoke(this, EventArgs.Empty);
        }

        public void Deactivate(bool close)
        {
            // A close also runs here for a screen that was never initialized; Caliburn deactivates
            // only a screen that is active, or initialized and being closed.
            if (!IsActive && !close)
            {
                return;
            }
            IsActive = false;
            OnDeactivate(close);
            Deactivated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnInitialize() { }

        protected virtual void OnActivate() { }

        protected virtual void OnDeactivate(bool close) { }

        public virtual void CanClose(Action<bool> callback) => callback(true);

        /// <summary>
        /// Caliburn's TryClose goes through the parent conductor's CloseItem or the view's window,
        /// and both ask CanClose first; this deactivates the screen before any guard is asked.
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            if (Parent is IConductor conductor)
            {
                conductor.DeactivateItem(this, true);
            }
            else
            {
                Deactivate(true);
            }
            CloseWindow?.Invoke(dialogResult);
        }
    }

    public abstract class ConductorBaseWithActiveItem<T> : Screen, IConductor where T : class
    {
        private T activeItem;

        public T ActiveItem
        {
            get => activeItem;
            set => ActivateItem(value);
        }

        public abstract void ActivateItem(T item);

        public abstract void DeactivateItem(T item, bool close);

        void IConductor.ActivateItem(object item) => ActivateItem((T)item);

        void IConductor.DeactivateItem(object item, bool close) => DeactivateItem((T)item, close);

        protected virtual void ChangeActiveItem(T newItem, bool closePrevious)
        {
            if (activeItem is IDeactivate previous && !ReferenceEquals(activeItem, newItem))
            {
                previous.Deactivate(closePrevious);
            }
            if (newItem is IChild child)
            {
                child.Parent = this;
            }
            if (IsActive && newItem is IActivate activate)
            {
                activate.Activate();
            }
            activeItem = newItem;
            NotifyOfPropertyChange(nameof(ActiveItem));
        }

        protected override void OnActivate()
        {
            (ActiveItem as IActivate)?.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            (ActiveItem as IDeactivate)?.Deactivate(close);
        }
    }

    public partial class Conductor<T> : ConductorBaseWithActiveItem<T> where T : class
    {
        public override void ActivateItem(T item)
        {
            if (item != null && ReferenceEquals(item, ActiveItem))
            {
                if (IsActive)
                {
                    (item as IActivate)?.Activate();
                }
                return;
            }
            // Caliburn first asks the current item's CanClose and keeps that item on a no; this
            // switches at once, and no conductor here overrides CanClose, so each one answers
            // true.
            ChangeActiveItem(item, true);
        }

        public override void DeactivateItem(T item, bool close)
        {
            if (item == null || !ReferenceEquals(item, ActiveItem))
            {
                return;
            }
            // Caliburn also asks CanClose first, then clears ActiveItem even when close is false;
            // here the active item stays when close is false.
            if (close)
            {
                ChangeActiveItem(null, true);
            }
            else
            {
                (item as IDeactivate)?.Deactivate(false);
            }
        }

        public partial class Collection
        {
            public class OneActive : ConductorBaseWithActiveItem<T>
            {
                /// <summary>
                /// Items added straight to this list get no Parent here; Caliburn sets Parent on
                /// items added and clears it on items removed.
                /// </summary>
                public BindableCollection<T> Items { get; } = new BindableCollection<T>();

                public override void ActivateItem(T item)
                {
                    if (item != null && ReferenceEquals(item, ActiveItem))
                    {
                        if (IsActive)
                        {
                            (item as IActivate)?.Activate();
                        }
                        return;
                    }
                    ChangeActiveItem(item, false);
                }

                protected override void ChangeActiveItem(T newItem, bool closePrevious)
                {
                    if (newItem != null && !Items.Contains(newItem))
                    {
                        Items.Add(newItem);
                    }
                    var previous = ActiveItem;
                    base.ChangeActiveItem(newItem, closePrevious);
                    if (closePrevious && previous != null && !ReferenceEquals(previous, newItem))
                    {
                        Items.Remove(previous);
                    }
                }

                public override void DeactivateItem(T item, bool close)
                {
                    if (item == null)
                    {
                        return;
                    }
                    if (!close)
                    {
                        (item as IDeactivate)?.Deactivate(false);
                        return;
                    }
                    if (ReferenceEquals(item, ActiveItem))
                    {
                        var index = Items.IndexOf(item);
                        var next = index > 0 ? Items[index - 1] : Items.Skip(1).FirstOrDefault();
                        ChangeActiveItem(next, true);
                    }
                    else
                    {
                        (item as IDeactivate)?.Deactivate(true);
                        Items.Remove(item);
                    }
                }

                protected override void OnDeactivate(bool close)
                {
                    if (close)
                    {
                        foreach (var item in Items.OfType<IDeactivate>().ToList())
                        {
                            item.Deactivate(true);
                        }
                        Items.Clear();
                    }
                    else
                    {
                        base.OnDeactivate(false);
                    }
                }
            }
        }
    }
}
