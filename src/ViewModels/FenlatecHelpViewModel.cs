using Caliburn.Micro;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Contracts;
using System.Collections.Generic;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// Fills the help screen with a fixed FAQ list built in code. Each entry pairs a plain-text
    /// Title with a Description that is a complete HTML document with its own styling and a
    /// bulleted answer. The list is created in OnViewLoaded and published through FaqList, so
    /// FaqList stays null until the view has loaded. Each load replaces it with a new list.
    /// Services go straight to SupportViewModel.
    /// </summary>
    public class FenlatecHelpViewModel : SupportViewModel
    {
        #region Fields

        /// <summary>
        /// Backing field for FaqList; it is null until OnViewLoaded assigns it.
        /// </summary>
        private List<HelpModel.Content> _FaqList;

        #endregion Fields

        #region Constructor

        public FenlatecHelpViewModel(IEventAggregator events, ISentryService sentryService, IDialerToServerService dialerToServerService) : base(events, sentryService, dialerToServerService)
        {
            
        }

        #endregion Constructor

        #region Properties

        public List<HelpModel.Content> FaqList
        {
            get { return _FaqList; }
            // Only a whole-list assignment raises a change notification; adding to or removing
            // from the List afterwards does not refresh bindings.
            set
            {
                _FaqList = value;
                NotifyOfPropertyChange(() => FaqList);
            }
        }

        protected override void OnViewLoaded(object view)
        {
            // Entries are recreated on every view load, and base.OnViewLoaded is not called here.
            FaqList = new List<HelpModel.Content>
            {
                new HelpModel.Content
                {
                    Title = "What do I get with Premium account?",
                    Description =
@"<!DOCTYPE html><html>    <head>        <title>What do I get with Premium account?</title>        <meta name='viewport' content='width=device-width' />        <style>            @import url('https://fonts.googleapis.com/css?family=Muli');            body {                font-family: 'Muli', Arial, Helvetica, sans-serif            }        </style>    </head>    <body>        <!-- Question 1 -->        <ul style='font-size:13px;color:rgb(87,87,87);padding:0 15px'>            <li>A Premium account gets you unlimited bandwidth and servers in 100+ locations and 5 simultaneous devices. </li>        </ul>        <!-- Question 1 -->    </body></html>"
                },
                new HelpModel.Content
                {
                    Title = "Why can I not connect to a server location or access an online service?",
                    Description =
@"<!DOCTYPE html><html>    <head>        <title>Why can I not connect to a server location or access an online service?</title>        <meta name='viewport' content='width=device-width' />        <style>            @import url('https://fonts.googleapis.com/css?family=Muli');            body {                font-family: 'Muli', Arial, Helvetica, sans-serif            }        </style>    </head>    <body>        <!-- Question 2 -->        <ul style='font-size:13px;color:rgb(87,87,87);padding:0 15px'>            <li>That server or online service might be blocked in your country,                 connect to a different server location.</li>                   </ul>        <!-- Question 2 -->    </body></html>"
                }
                };

        }
        #endregion Properties
    }
}
