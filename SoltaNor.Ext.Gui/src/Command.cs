/*
 * Defines menu commands: CommandBase holds display data and a per-size icon cache, and
 * ContextCommand binds an app core object and a context object to pluggable condition and action
 * delegates that decide Enabled and run Execute.
 */
using System.Collections.Generic;
using System.Drawing;

namespace SoltaNor.Ext.Gui
{
    public abstract class CommandBase
    {
        public string Group { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public Icon Icon { get; set; }

        private Dictionary<int, Image> iconCache;

        /// <summary>
        /// Builds a bitmap of the given size once and reuses it on later calls; returns null
        /// without caching when Icon is null. The cache is keyed by size only and is not cleared
        /// when Icon is set.
        /// </summary>
        public Image GetIconImage(int size)
        {
            if (Icon == null) return null;
            if (iconCache == null) iconCache = new Dictionary<int, Image>();
            if (!iconCache.ContainsKey(size))
                iconCache.Add(size, new Icon(Icon, size, size).ToBitmap());
            return iconCache[size];
        }

        public abstract bool Enabled { get; }

        public abstract void Execute();
    }

    public class ContextCommand<TAppCore, TContext> : CommandBase
    {
        public ContextCommand()
        {
            ConditionDefault = true;
        }

        public TAppCore AppCore { get; set; }
        public TContext Context { get; set; }

        private ConditionHandler<TAppCore, TContext> ConditionHandler { get; set; }
        private ActionHandler<TAppCore, TContext> ActionHandler { get; set; }

        public void SetCondition(ConditionHandler<TAppCore, TContext> handler)
        {
            ConditionHandler = handler;
        }

        public void SetAction(ActionHandler<TAppCore, TContext> handler)
        {
            ActionHandler = handler;
        }

        public bool ConditionDefault { get; set; }

        public override bool Enabled
        {
            get
            {
                if (ConditionHandler == null) return ConditionDefault;
                // ConditionResult.Value starts false, so a handler that never sets it leaves the
                // command disabled.
                var res = new ConditionResult();
                ConditionHandler(AppCore, Context, res);
                return res.Value;
            }
        }

        public override void Execute()
        {
            // Throws if no action was set; CommandLoader only keeps commands whose action handler
            // was built.
            ActionHandler(AppCore, Context);
        }
    }
}
