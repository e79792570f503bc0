using System;


namespace SoltaNor.Core
{
    public class GraphFlagChangedEventArgs : EventArgs
    {
        private readonly string name;
        private readonly TokenState state;

        /// <summary>
        /// Returns the name of the flag that was changed.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <returns>The new state of the flag</returns>
        public TokenState State
        {
            get { return state; }
        }
        /// <summary>
        /// Name and state are copied now, so later changes to the flag do not show here. flag must
        /// not be null.
        /// </summary>
        public GraphFlagChangedEventArgs(IFlag flag)
        {
            name = flag.FlagName;
            state = flag.FlagState;
        }
    }
}
