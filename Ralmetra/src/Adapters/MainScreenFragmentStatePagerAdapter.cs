/*
 * Pages fragments into a pager, keeping each live fragment and each destroyed fragment's saved
 * state in lists indexed by slot, and lets the displayed order of those slots be remapped. An
 * optional order array maps slot to displayed position: EncodePosition goes from slot to display,
 * and DecodePosition goes back, falling back to the same number when no order is set or the value
 * isn't found. InstantiateItem and DestroyItem queue adds and removes on one shared transaction,
 * which FinishUpdate commits and runs, so the pager must bracket them with that call. SaveState
 * and RestoreState carry both lists and the order across recreation.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using View = global::Android.Views.View;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Ralmetra.Adapters
{
    public abstract class MainScreenFragmentStatePagerAdapter : PagerAdapter
    {
        /// <summary>
        /// Saved state per slot, filled in by DestroyItem; a null entry means the slot's next
        /// fragment starts without saved state.
        /// </summary>
        private List<Fragment.SavedState> _savedState = new List<Fragment.SavedState>();
        /// <summary>
        /// Live fragments per slot; a slot holds null once its fragment is destroyed, and the list
        /// is padded with nulls to reach higher slots.
        /// </summary>
        private readonly List<Fragment> _fragments = new List<Fragment>();
        private readonly FragmentManager _fragmentManager;
        /// <summary>
        /// Pending transaction shared by InstantiateItem and DestroyItem, created lazily and
        /// cleared by FinishUpdate after commit.
        /// </summary>
        private FragmentTransaction _curTransaction;
        private Fragment _currentPrimaryItem;

        private string Tag => GetType().ToString();

        protected MainScreenFragmentStatePagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        public override void StartUpdate(ViewGroup container)
        {

        }

        /// <summary>
        /// Receives the slot index (the decoded position), not the displayed position, so a
        /// subclass builds the same page for a slot whatever order is in effect.
        /// </summary>
        public abstract Fragment GetItem(int position);

        /// <summary>
        /// Null means no remapping; entry i is the displayed position of slot i, e.g. with [2,0,1]
        /// slot 0 shows at position 2.
        /// </summary>
        private int[] _pagesOrder;
        private int EncodePosition(int position)
        {
            // Slots beyond the array length keep their own index as displayed position.
            if (_pagesOrder != null && position < _pagesOrder.Length)
                return _pagesOrder[position];
            return position;
        }

        private int DecodePosition(int position)
        {
            if (_pagesOrder != null)
            {
                // With [2,0,1], displayed position 0 is found at index 1, so slot 1 is shown
                // first.
                var index = System.Array.IndexOf(_pagesOrder, position);
                if (index >= 0)
                    return index;
            }
            return position;
        }

        public override Object InstantiateItem(ViewGroup container, int position)
        {
            // A cached fragment for this slot is returned as is, without touching the transaction.
            var pos = DecodePosition(position);
            if (_fragments.Count > pos)
            {
                var fragment = _fragments[pos];
                if (fragment != null)
                    return fragment;
            }

            if (_curTransaction == null)
            {
                _curTransaction = _fragmentManager.BeginTransaction();
            }

            var f = GetItem(pos);

            // Applies state saved by DestroyItem or restored by RestoreState for this slot before
            // the fragment is added.
            if (_savedState.Count > pos)
            {
                var fss = _savedState[pos];
                if (fss != null)
                {
                    f.SetInitialSavedState(fss);
                }
            }

            while (_fragments.Count <= pos)
                _fragments.Add(null);

            // The menu stays hidden until SetPrimaryItem makes this fragment primary.
            f.SetMenuVisibility(false);
            _fragments[pos] = f;
            // The add only takes effect when FinishUpdate commits the shared transaction.
            _curTransaction.Add(container.Id, f);
            return f;
        }

        public override void DestroyItem(ViewGroup container, int position, Object objectValue)
        {
            var fragment = objectValue as Fragment;
            if (_curTransaction == null)
            {
                _curTransaction = _fragmentManager.BeginTransaction();
            }

            var pos = _fragments.IndexOf(fragment);
            // Padding uses the fragment's list index, which is the slot written; it can differ
            // from the displayed position once an order is set.
            while (_savedState.Count <= pos)
                _savedState.Add(null);

            // Keeping the state lets InstantiateItem later rebuild this slot with it.
            _savedState[pos] = _fragmentManager.SaveFragmentInstanceState(fragment);
            _fragments[pos] = null;

            _curTransaction.Remove(fragment);
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Object objectValue)
        {
            var fragment = objectValue as Fragment;
            // Only the primary fragment shows its menu; switching hides the previous one first.
            if (fragment != _currentPrimaryItem)
            {
                if (_currentPrimaryItem != null)
                {
                    _currentPrimaryItem.SetMenuVisibility(false);
                }
                if (fragment != null)
                {
                    fragment.SetMenuVisibility(true);
                }
                _currentPrimaryItem = fragment;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            if (_curTransaction != null)
            {
                // Committing with state loss allowed avoids the exception a plain commit throws
                // after the host saved its state; executing pending transactions then attaches the
                // added fragments before this returns.
                _curTransaction?.CommitAllowingStateLoss();
                _curTransaction = null;
                _fragmentManager?.ExecutePendingTransactions();
            }
        }

        public override bool IsViewFromObject(View view, Object objectValue)
        {
            // Pages are matched by the fragment's root view.
            return ((objectValue as Fragment)?.View == view);
        }

        public override IParcelable SaveState()
        {
            Bundle state = null;
            if (_savedState.Count > 0)
            {
                state = new Bundle();
                var fss = new Fragment.SavedState[_savedState.Count];
                _savedState.CopyTo(fss);
                state.PutParcelableArray("states", fss);
                // The order is written only inside this branch, so it is saved only when at least
                // one slot has saved state.
                state.PutIntArray("order", _pagesOrder);
            }
            for (int i = 0; i < _fragments.Count; i++)
            {
                var f = _fragments[i];
                if (f != null)
                {
                    if (state == null)
                    {
                        state = new Bundle();
                    }
                    // Key is f plus the slot index, e.g. f2 for slot 2; RestoreState parses the
                    // digits back into the slot.
                    var key = $"f{i}";
                    _fragmentManager.PutFragment(state, key, f);
                }
            }
            return state;
        }

        public override void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
        {
            if (state != null)
            {
                var bundle = state as Bundle;
                bundle.SetClassLoader(loader);
                var states = bundle.GetParcelableArray("states");
                var order = bundle.GetIntArray("order");
                // Both lists are rebuilt entirely from the bundle.
                _savedState.Clear();
                _fragments.Clear();
                if (states != null)
                {
                    for (var i = 0; i < states.Length; i++)
                        _savedState.Add(states[i] as Fragment.SavedState);
                }

                if (order != null)
                {
                    _pagesOrder = order;
                }

                var keys = bundle.KeySet();
                foreach (var key in keys)
                {
                    // The states and order keys don't begin with f, so only fragment keys reach
                    // the parse.
                    if (key.StartsWith("f", System.StringComparison.Ordinal))
                    {
                        var position = int.Parse(key.Substring(1));
                        var f = (Fragment)_fragmentManager.GetFragment(bundle, key);
                        if (f != null)
                        {
                            while (_fragments.Count <= position)
                                _fragments.Add(null);

                            // Restored fragments start with hidden menus, as in InstantiateItem.
                            f.SetMenuVisibility(false);
                            _fragments[position] = f;
                        }
                    }
                }
            }
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        public override int GetItemPosition(Object objectValue)
        {
            base.GetItemPosition(objectValue);

            var fragment = objectValue as Fragment;
            var index = _fragments.IndexOf(fragment);

            // The fragment's slot is mapped to its displayed position under the current order.
            int position = EncodePosition(index);
            // The round trip fails when the order has duplicates: with [1,1,0], slot 1 encodes to
            // 1 but 1 decodes to slot 0, so this throws with the slot index.
            if (DecodePosition(EncodePosition(index)) != index)
            {
                throw new Exception($"{index}");
            }

            return position;
        }

        public void ChangePagesOrder(int[] order)
        {
            // The same array reference returns early, so an array changed in place and passed
            // again causes no refresh.
            if (order == _pagesOrder)
                return;
            // The order must have one entry per page.
            if (order.Length != Count)
                throw new System.ArgumentException(nameof(order));
            _pagesOrder = order;
            // The pager then asks GetItemPosition for each live fragment, which places pages at
            // their new displayed positions.
            NotifyDataSetChanged();
        }
    }
}
