/*
 * Base for the settings of the wall's six features, which subclasses supply together with ways to
 * change their visibility. All builds a new array of the six in a fixed order on each read, and
 * WallRequiresConnection scans it.
 */
using System.Collections.Generic;

namespace Ralmetra.Reader.Db.Configuration
{
    public abstract class AbstractWallConfigInfo
    {
        public abstract void setVisibleFeatures(List<string> names);

        public abstract void setAllVisible(bool visible);

        public AbstractWallFeature[] All
        {
            get
            {
                return new AbstractWallFeature[]
                           {
                               Blog,
                               RecentlyPublished,
                               Promotions,
                               LastActions,
                               AccountNotifications,
                               Recommended
                           };
            }
        }

        public abstract AbstractWallFeature Blog { get; }
        public abstract AbstractWallFeature RecentlyPublished { get; }
        public abstract AbstractWallFeature Promotions { get; }
        public abstract AbstractWallFeature LastActions { get; }
        public abstract AbstractWallFeature AccountNotifications { get; }
        public abstract AbstractWallFeature Recommended { get; }

        /// <summary>
        /// True as soon as one feature is both shown and needs the network; hidden network features
        /// do not count.
        /// </summary>
        public bool WallRequiresConnection
        {
            get
            {
                foreach (AbstractWallFeature c in All)
                {
                    if (c.Show && c.RequiresNet)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
