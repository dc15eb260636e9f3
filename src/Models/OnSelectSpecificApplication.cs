/*
 * Wraps a Caliburn.Micro bindable collection of ApplicationListModel, which is null until
 * assigned.
 */
using PelvaTec.Entity.Models;

namespace PelvaTec.App.Models
{
    public class OnSelectSpecificApplication
    {
        public Caliburn.Micro.BindableCollection<ApplicationListModel> Applications { get; set; }
    }
}
