/*
 * Holds a list of string parameters that IActionHandler.Process receives.
 */
using System.Collections.Generic;

namespace PelvaTec.Entity.Models.DTO
{
    public class PureAction
    {
        public List<string> parameters { get; set; }
    }
}
