/*
 * Holds which wall features are shown, each one backed by a boolean column of the Gui table read
 * through a shared SqlGuiConfigInfo. Each of the six feature objects is created on first access
 * and then reused, with its RequiresNet flag set in code, false only for LastActions. Changing
 * visibility builds one UPDATE statement over the columns, runs it, then copies the new values
 * onto the feature objects so they match the table. A SqlWallFeature saves its own Show value
 * through the same gui object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ralmetra.Reader.Db.Configuration;


namespace Ralmetra.Reader.Db.Sql.Configuration
{
	internal class SqlWallConfigInfo 
        : AbstractWallConfigInfo
	{
        internal SqlWallConfigInfo(SqlGuiConfigInfo gui)
        {
            this.gui = gui;
        }

        public override AbstractWallFeature Blog
        {
            get
            {
                if (blog == null)
                    blog = getFeature(COL_BLOG, true);

                return blog;
            }
        }

        public override AbstractWallFeature RecentlyPublished
        {
            get
            {
                if (recentlyPublished == null)
                    recentlyPublished = getFeature(COL_LATEST, true);

                return recentlyPublished;
            }
        }

        public override AbstractWallFeature Promotions
        {
            get
            {
                if (promotions == null)
                    promotions = getFeature(COL_PROMO, true);

                return promotions;
            }
        }

        public override AbstractWallFeature LastActions
        {
            get
            {
                if (lastActions == null)
                    lastActions = getFeature(COL_ACTIONS, false);

                return lastActions;
            }
        }

        public override AbstractWallFeature AccountNotifications
        {
            get
            {
                if (accountNotifications == null)
                    accountNotifications = getFeature(COL_ACCOUNT, true);

                return accountNotifications;
            }
        }

        public override AbstractWallFeature Recommended
        {
            get
            {
                if (recommended == null)
                    recommended = getFeature(COL_RECOMMENDED, true);

                return recommended;
            }
        }

        /// <summary>
        /// Maps a column name to its feature, creating the feature if needed; any other name
        /// throws.
        /// </summary>
        public AbstractWallFeature this[String idx]
        {
            get
            {
                if (idx == COL_RECOMMENDED)
                    return Recommended;
                if (idx == COL_PROMO)
                    return Promotions;
                if (idx == COL_LATEST)
                    return RecentlyPublished;
                if (idx == COL_BLOG)
                    return Blog;
                if (idx == COL_ACTIONS)
                    return LastActions;
                if (idx == COL_ACCOUNT)
                    return AccountNotifications;

                throw new Exception("Unknown wall feaeture " + idx);
            }
        }

		private AbstractWallFeature getFeature(String column, bool netRequired)
		{
		    // The current visibility is read from the column when the feature is first created and
		    // not read again.
		    bool show = gui.getProperty<bool>(column);
            return new SqlWallFeature(column, gui)
                        {
                            Show = show,
                            RequiresNet = netRequired
                        };
		}

		/// <summary>
		/// Hides every feature first with its own statement, then returns early for a null or empty
		/// list. Otherwise each name must be a column name known to the indexer; for names
		/// wall_blog and wall_promo the statement becomes "UPDATE Gui SET wall_blog = 1, wall_promo
		/// = 1". An unknown name throws after the hide statement has already run.
		/// </summary>
		public override void setVisibleFeatures(List<String> names)
		{
            setAllVisible(false);
            if (names == null || names.Count == 0)
                return;
            StringBuilder sb = new StringBuilder("UPDATE Gui SET");
		    foreach (var name in names)
		    {
		        sb.AppendFormat(" {0} = 1,", this[name].ColumnName);
		    }
            // Drops the trailing comma left by the last column.
            sb.Remove(sb.Length - 1, 1);

		    using (var cmd = SqlConfig.Instance.getCommand())
		    {
		        cmd.CommandText = sb.ToString();
		        cmd.ExecuteNonQuery();
                foreach (var name in names)
                    this[name].Show = true;
		    }
		}

		/// <summary>
		/// Writes 1 or 0 to the column of every feature in All with one statement, then sets Show
		/// on the same objects to match.
		/// </summary>
		public override void setAllVisible(bool visible)
		{
            StringBuilder sb = new StringBuilder("UPDATE Gui SET");
            foreach (AbstractWallFeature af in All)
            {
                sb.AppendFormat(" {0} = {1},", af.ColumnName, visible ? "1" : "0");
            }
            // Drops the trailing comma left by the last column.
            sb.Remove(sb.Length - 1, 1);
            using (var cmd = SqlConfig.Instance.getCommand())
            {
                cmd.CommandText = sb.ToString();
                cmd.ExecuteNonQuery();
                foreach (AbstractWallFeature feature in All)
                    feature.Show = visible;
            }
		}

        #region private

        /// <summary>
        /// Shared with every SqlWallFeature created here, so reads and saves all go through one gui
        /// object.
        /// </summary>
        private SqlGuiConfigInfo gui;
        
        private AbstractWallFeature blog;
        private const string COL_BLOG = "wall_blog";

        private AbstractWallFeature recentlyPublished;
        private const string COL_LATEST = "wall_latest";

        private AbstractWallFeature promotions;
        private const string COL_PROMO = "wall_promo";

        private AbstractWallFeature lastActions;
        private const string COL_ACTIONS = "wall_recent";

        private AbstractWallFeature accountNotifications;
        private const string COL_ACCOUNT = "wall_important";

        private AbstractWallFeature recommended;
        private const string COL_RECOMMENDED = "wall_recommended";
        #endregion
	}

    internal class SqlWallFeature : AbstractWallFeature
    {
        private SqlGuiConfigInfo gui;

        internal SqlWallFeature(string colName, SqlGuiConfigInfo gui)
        {
            ColumnName = colName;
            this.gui = gui;
        }

        public void save()
        {
            // Writes the current Show value to this feature's column.
            gui.updateProperty(ColumnName, Show, false);
        }
    }
}
