using Caliburn.Micro;
using PelvaTec.App.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PelvaTec.App.UserControls
{
    /// <summary>
    /// The program's message box: a small modal window with a caption, the message, an optional
    /// icon and one or two buttons.
    /// The primary button (buttonOkayText, "OK" when empty) answers MessageBoxResult.OK for every
    /// button kind, YesNo included; the second button (buttonCancelText) answers
    /// MessageBoxResult.Cancel. A box closed by its window button answers Cancel when it has a
    /// second button and None otherwise (None always with returnNoneOnClose). A box closed by
    /// closebox answers None.
    /// </summary>
    public class MessageBoxExtended : Window
    {
        #region Fields

        /// <summary>
        /// Seconds a delayed (isDelay) or kill-switch (isUTB) box stays open without an answer.
        /// </summary>
        private const int CloseDelaySeconds = 30;

        /// <summary>
        /// The boxes now open, the most recent last.
        /// </summary>
        private static readonly List<MessageBoxExtended> OpenBoxes = new List<MessageBoxExtended>();

        private readonly MessageBoxResult _closeResult;
        private readonly TextBlock _countdownText;
        private DispatcherTimer _timer;
        private int _secondsLeft;
        private bool _answered;
        private MessageBoxResult _result = MessageBoxResult.None;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Publishes the overlay requests of boxes shown with isShowOverlay. Set at sign-in.
        /// </summary>
        public static IEventAggregator EventAggregator { get; set; }

        #endregion Properties

        #region Constructor

        private MessageBoxExtended(string message, string caption, bool hasSecondButton, string image, string buttonOkayText,
            string buttonCancelText, bool isCustomTitle, bool hasTimer, bool isShowUIButtonAsMessage,
            bool returnNoneOnClose, bool isTopmost)
        {
            // A box never takes the main-window role, which the shell window needs.
            if (Application.Current != null && Application.Current.MainWindow == this)
            {
                Application.Current.MainWindow = null;
            }

            _closeResult = hasSecondButton && !returnNoneOnClose ? MessageBoxResult.Cancel : MessageBoxResult.None;

            Title = caption ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = isTopmost;

            var owner = Application.Current?.MainWindow;
            if (owner != null && owner.IsLoaded && owner.IsVisible)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            var panel = new StackPanel { Margin = new Thickness(20), MaxWidth = 380 };

            var heading = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 10) };
            var icon = LoadImage(image);
            if (icon != null)
            {
                heading.Children.Add(new Image { Source = icon, Width = 24, Height = 24, Margin = new Thickness(0, 0, 8, 0) });
            }
            // With a custom title the caption is the window's title only.
            if (!isCustomTitle && !string.IsNullOrEmpty(caption))
            {
                heading.Children.Add(new TextBlock { Text = caption, FontSize = 16, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
            }
            if (heading.Children.Count > 0)
            {
                panel.Children.Add(heading);
            }

            panel.Children.Add(new TextBlock { Text = message ?? string.Empty, TextWrapping = TextWrapping.Wrap });

            _countdownText = new TextBlock { Margin = new Thickness(0, 8, 0, 0), Visibility = hasTimer ? Visibility.Visible : Visibility.Collapsed };
            panel.Children.Add(_countdownText);

            // The buttons stand one under another across the box when shown as part of the message.
            var buttons = new StackPanel
            {
                Orientation = isShowUIButtonAsMessage ? Orientation.Vertical : Orientation.Horizontal,
                HorizontalAlignment = isShowUIButtonAsMessage ? HorizontalAlignment.Stretch : HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0)
            };
            buttons.Children.Add(CreateButton(string.IsNullOrEmpty(buttonOkayText) ? Properties.Resources.OK : buttonOkayText, MessageBoxResult.OK, true, false));
            if (hasSecondButton)
            {
                buttons.Children.Add(CreateButton(string.IsNullOrEmpty(buttonCancelText) ? Properties.Resources.Cancel : buttonCancelText, MessageBoxResult.Cancel, false, true));
            }
            panel.Children.Add(buttons);

            Content = panel;

            Closing += (s, e) =>
            {
                if (!_answered)
                {
                    _result = _closeResult;
                }
            };
            Closed += (s, e) => StopOwnTimer();

            if (hasTimer)
            {
                StartTimer();
            }
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Shows the box and waits for its answer; from another thread it is shown on the UI
        /// thread.
        /// </summary>
        /// <param name="message">The text of the box.</param>
        /// <param name="caption">The window title, also shown as the heading.</param>
        /// <param name="button">OK shows one button unless both button texts are given; YesNo,
        /// OKCancel and YesNoCancel show two.</param>
        /// <param name="image">Icon key: assets/messagebox/&lt;key&gt;.png, when present.</param>
        /// <param name="isShowOverlay">The shell dims its content while the box is open.</param>
        /// <param name="buttonOkayText">Text of the primary button ("OK" when empty).</param>
        /// <param name="buttonCancelText">Text of the second button ("Cancel" when empty).</param>
        /// <param name="isRetryable">Accepted for the callers; the box looks and answers the same
        /// either way.</param>
        /// <param name="isCustomTitle">The caption is the window title only, with no heading.</param>
        /// <param name="isDelay">The box closes unanswered after 30 seconds unless StopTimer is
        /// called.</param>
        /// <param name="isShowUIButtonAsMessage">The buttons stand one under another across the
        /// box.</param>
        /// <param name="isUTB">The kill-switch prompt: like isDelay, it closes unanswered after 30
        /// seconds, so the caller goes on with its second button's answer.</param>
        /// <param name="returnNoneOnClose">Closing the window without pressing a button answers
        /// None, never Cancel.</param>
        /// <param name="isTopmost">The box stays above other windows.</param>
        /// <returns>OK for the primary button, Cancel for the second, or the close answer.</returns>
        public static MessageBoxResult Show(string message, string caption = null, MessageBoxButton button = MessageBoxButton.OK, string image = null, bool isShowOverlay = false, string buttonOkayText = null, string buttonCancelText = null, bool isRetryable = false, bool isCustomTitle = false, bool isDelay = false, bool isShowUIButtonAsMessage = false, bool isUTB = false, bool returnNoneOnClose = false, bool isTopmost = false)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => Show(message, caption, button, image, isShowOverlay, buttonOkayText, buttonCancelText,
                    isRetryable, isCustomTitle, isDelay, isShowUIButtonAsMessage, isUTB, returnNoneOnClose, isTopmost));
            }

            bool hasSecondButton = button != MessageBoxButton.OK
                || (!string.IsNullOrEmpty(buttonOkayText) && !string.IsNullOrEmpty(buttonCancelText));

            var box = new MessageBoxExtended(message, caption, hasSecondButton, image, buttonOkayText, buttonCancelText,
                isCustomTitle, isDelay || isUTB, isShowUIButtonAsMessage, returnNoneOnClose, isTopmost);

            if (isShowOverlay)
            {
                EventAggregator?.PublishOnUIThread(new OnShowOverlay { ShowOverlayScreen = true });
            }
            OpenBoxes.Add(box);
            try
            {
                box.ShowDialog();
            }
            finally
            {
                OpenBoxes.Remove(box);
                if (isShowOverlay)
                {
                    EventAggregator?.PublishOnUIThread(new OnShowOverlay { ShowOverlayScreen = false });
                }
            }
            return box._result;
        }

        /// <summary>
        /// Closes the most recently opened box that is still open; its Show answers None.
        /// </summary>
        public static void closebox()
        {
            if (OpenBoxes.Count == 0)
            {
                return;
            }
            var box = OpenBoxes[OpenBoxes.Count - 1];
            box.Answer(MessageBoxResult.None);
        }

        /// <summary>
        /// Stops the closing countdown of every open box; the boxes stay open until answered.
        /// </summary>
        public static void StopTimer()
        {
            foreach (var box in OpenBoxes)
            {
                box.StopOwnTimer();
                box._countdownText.Visibility = Visibility.Collapsed;
            }
        }

        private Button CreateButton(string text, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            var button = new Button
            {
                Content = text,
                MinWidth = 90,
                Margin = new Thickness(8, 4, 0, 0),
                Padding = new Thickness(10, 4, 10, 4),
                IsDefault = isDefault,
                IsCancel = isCancel
            };
            button.Click += (s, e) => Answer(result);
            return button;
        }

        private void Answer(MessageBoxResult result)
        {
            _answered = true;
            _result = result;
            Close();
        }

        private void StartTimer()
        {
            _secondsLeft = CloseDelaySeconds;
            ShowCountdown();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (s, e) =>
            {
                _secondsLeft--;
                if (_secondsLeft <= 0)
                {
                    StopOwnTimer();
                    Close();
                    return;
                }
                ShowCountdown();
            };
            _timer.Start();
        }

        private void ShowCountdown()
        {
            _countdownText.Text = string.Format("This message closes in {0} seconds.", _secondsLeft);
        }

        private void StopOwnTimer()
        {
            _timer?.Stop();
            _timer = null;
        }

        /// <summary>
        /// The icon for a key such as "alert" or "Warning", or null when the program has none.
        /// </summary>
        private static BitmapImage LoadImage(string image)
        {
            if (string.IsNullOrWhiteSpace(image) || Application.Current == null)
            {
                return null;
            }
            var uri = new Uri("pack://application:,,,/assets/messagebox/" + Uri.EscapeDataString(image.Trim().ToLowerInvariant()) + ".png");
            try
            {
                if (Application.GetResourceStream(uri) == null)
                {
                    return null;
                }
                return new BitmapImage(uri);
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }

        #endregion Methods
    }
}
