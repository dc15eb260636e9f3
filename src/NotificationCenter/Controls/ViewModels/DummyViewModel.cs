using System.Collections.Generic;
using NotificationCenter.Infrastructure.Handlers;

namespace NotificationCenter.Controls.ViewModels
{
    public class DummyViewModel : INotificationUIHandler
    {
        public string Locale { get; set; }

        public List<NotificationItemViewModel> Notifications { get; set; }
    }
}
