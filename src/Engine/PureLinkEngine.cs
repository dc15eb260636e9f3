/*
 * Parses an app-link URL, splits its path into unescaped segments and hands every segment after
 * the first to the handler that the factory returns for the first one, together with the full URL.
 */
using System;
using System.Linq;
using PelvaTec.App.Interface;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.App.Engine
{
    /// <summary>
    /// Runs an app link: quatevik://applinks/{action}/{parameter}/... The action names the
    /// handler; the path segments after it become the action's parameters.
    /// </summary>
    public class PureLinkEngine : IPureLinkEngine
    {
        private readonly IActionProcessorFactory actionProcessorFactory;

        public PureLinkEngine(IActionProcessorFactory actionProcessorFactory)
        {
            this.actionProcessorFactory = actionProcessorFactory;
        }

        public void Process(string url)
        {
            // Text that is not an absolute URI returns silently; every later failure shows the
            // failure popup instead.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return;
            }
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToList();
            if (segments.Count > 0 && Enum.TryParse(segments[0], out PureLinksActions action) && Enum.IsDefined(typeof(PureLinksActions), segments[0]))
            {
                var handler = actionProcessorFactory.GetActionProcessor(action);
                if (handler != null)
                {
                    handler.Process(new PureAction { parameters = segments.Skip(1).ToList() }, url);
                    return;
                }
            }
            Common.PureLinkActionFailureMessagePopup();
        }
    }
}
