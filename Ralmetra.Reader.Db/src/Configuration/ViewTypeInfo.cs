/*
 * Fixed set of two view choices, grid and list, each a shared static instance whose id is its
 * ItemViewType value. byId and Get look them up from an integer or from the enum and throw on any
 * other value; ViewType casts the id back.
 */
using System;

namespace Ralmetra.Reader.Db.Configuration
{
    public class ViewTypeInfo : AbstractViewInfo
    {
        public static ViewTypeInfo byId(int id)
        {
            switch ((ItemViewType)id)
            {
                case ItemViewType.GRID:
                    return GridView;

                case ItemViewType.LIST:
                    return ListView;

                default:
                    throw new Exception("Invalid view type " + id);
            }
        }

        private static ViewTypeInfo grid = new ViewTypeInfo((int) ItemViewType.GRID, "view_grid");

        public static ViewTypeInfo GridView
        {
            get { return grid; }
        }

        private static ViewTypeInfo list = new ViewTypeInfo((int) ItemViewType.LIST, "view_list");

        public static ViewTypeInfo ListView
        {
            get { return list; }
        }

        /// <summary>
        /// Returns a new array holding the grid then the list instance on each read.
        /// </summary>
        public static ViewTypeInfo[] All
        {
            get
            {
                return new ViewTypeInfo[] {
                                              grid, list
                                          };
            }
        }


        public static ViewTypeInfo Get(ItemViewType type)
        {

            switch (type)
            {
                case ItemViewType.GRID:
                    return GridView;
                case ItemViewType.LIST:
                    return ListView;
                default:
                    throw new Exception("unknown view type " + type);
            }
        }

        public ItemViewType ViewType
        {
            get { return (ItemViewType)Id; }
        }

        /// <summary>
        /// Internal, so only this assembly can create further view choices.
        /// </summary>
        internal ViewTypeInfo(int id, string name)
            : base(id, name)
        { }
    }
}
