/*
 * Event arguments carrying a state string, a part-state string and a settable Done flag; shorter
 * constructors chain down, filling missing strings with string.Empty.
 */
using System;

namespace Elvedex.Common.WpfTools
{
    public class StateArgs : System.EventArgs
    {
        public StateArgs():this(string.Empty)
        {
        }
        public StateArgs(string state):this(state,string.Empty)
        {
        }

        public StateArgs(string state, string partState)
        {
            State = state;
            PartState = partState;
        }

        public bool Done { get; set; }

        public string PartState { get; set; }
        public string State { get; set; }
    }
}
