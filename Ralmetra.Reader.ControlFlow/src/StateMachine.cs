/*
 * Tracks navigation between application screens as a history stack and checks each move against
 * fixed rules. stateTransition asks validateTransition whether the visible screen may move to
 * dest. If not, it tries the reverse move; when that is allowed the move counts as going back, and
 * otherwise InvalidTransitionException is thrown. updateHistory then pushes a record for a forward
 * move, trims the stack down to dest for a back move, or clears everything on HOME.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.ControlFlow
{
	/// <summary>
	/// Thrown by stateTransition when neither the move from curr to dest nor its reverse passes
	/// validateTransition; the message names both screens.
	/// </summary>
	public class InvalidTransitionException : Exception
	{
		private const string MESSAGE_FORMAT = "Invalid transition from {0} to {1}";

		public InvalidTransitionException(ApplicationScreen curr, ApplicationScreen dest)
			: base(String.Format(MESSAGE_FORMAT, curr, dest))
		{
		}
	}

	class StateMachine
	{
		internal readonly List<object> requestArgs = new List<object>();

		/// <summary>
		/// Used as a stack: the last element is the current screen, and the list is emptied on each
		/// move to HOME.
		/// </summary>
		internal readonly List<AppStateRecord> screenHistory = new List<AppStateRecord>();

		internal readonly Dictionary<string, ApplicationScreen> screenToUrlMapping =
				new Dictionary<string, ApplicationScreen>();

		/// <summary>
		/// Returns true when the move was accepted only as the reverse of an allowed move. Example:
		/// SHELF_ITEMS to SHELVES fails forward, since SHELVES needs HOME, but SHELVES to
		/// SHELF_ITEMS is allowed, so the result is true and history is cut back to the SHELVES
		/// record.
		/// </summary>
		internal bool stateTransition(ApplicationState state, ApplicationScreen dest)
		{
			bool back = false;

			if (!this.validateTransition(state, state.VisibleScreenType, dest))
			{
				back = this.validateTransition(state, dest, state.VisibleScreenType);

				if (!back)
				{
					throw new InvalidTransitionException(state.VisibleScreenType, dest);
				}
			}

			// A repeated move to the visible screen leaves history alone, except on the very first
			// transition, so the starting screen still gets a record.
			if (state.VisibleScreenType != dest || this.screenHistory.Count == 0)
			{
				//when entering the state machine without request, we can omit one history entry
				this.updateHistory(state, dest, back);
			}

			if (Log.IsLoggable(LogLevel.VERBOSE))
			{
				Log.Verbose(this, "current url history [{0}]:", screenHistory.Count);

				for (int i = 0; i < this.screenHistory.Count; i++)
				{
					Log.Verbose(this, "{0}. {1}", i + 1, this.screenHistory[i].Screen);
				}
			}

			return back;
		}

		/// <summary>
		/// Null when the history is empty, as it is right after any move to HOME.
		/// </summary>
		internal AppStateRecord CurrentStateRecord
		{
			get
			{
				return this.screenHistory.Count == 0 ? null : this.screenHistory[this.screenHistory.Count - 1];
			}
		}

		/// <summary>
		/// Removes steps - 1 entries from the top, capped at the history size; updateHistory relies
		/// on this so the target record becomes the new top.
		/// </summary>
		internal void goBack(int steps)
		{
			if (steps == 0)
			{
				return;
			}
			else if (this.screenHistory.Count == 0)
			{
				Log.Warning(this, "attempt to go back while history count == 0");
				return;
			}

			// Example: Count 5 and steps 3 give min(2, 5) = 2 and topIdx 3, so two removals leave
			// 3 entries. Steps 1 removes nothing, and a negative value puts topIdx above Count so
			// the loop does not run.
			steps = Math.Min(steps - 1, this.screenHistory.Count);
			int topIdx = this.screenHistory.Count - steps;
			while (topIdx < this.screenHistory.Count)
			{
				//deleting "going-back" elements and current element.
				this.screenHistory.RemoveAt(this.screenHistory.Count - 1);
			}
		}

		private void updateHistory(ApplicationState state, ApplicationScreen dest, bool goingBack)
		{
			// This method never records HOME; it resets the history and the related state flags
			// instead.
			if (dest == ApplicationScreen.HOME)
			{
				this.cleanup(state);
				return;
			}

			if (!goingBack)
			{

				AppStateRecord rcd = new AppStateRecord();
				rcd.Screen = dest;
				// Screens tied to a selection store it in Arg: the current shelf id, the last
				// search request URL, the LastUse sort order or the issue list object id. Every
				// other screen leaves Arg unset.
				if (dest == ApplicationScreen.SHELF_ITEMS)
				{
					rcd.Arg = state.CurrentShelf.Id;
				}
				else if (dest == ApplicationScreen.SEARCH_RESULTS)
				{
					rcd.Arg = state.LastSearchRequestUrl;
				}
				else if (dest == ApplicationScreen.RECENTLY_USED)
				{
					rcd.Arg = ItemSortOrder.LastUse;
				}
				else if (dest == ApplicationScreen.PAPER_ISSUE_LIST)
				{
					rcd.Arg = state.IssueListObject.Id;
				}
				this.screenHistory.Add(rcd);

			}
			else
			{
				//go back dest - going back to already visited state, shortening the history
				//or finding the state in existing history and cutting the history to the 
				//state in hystory
				int foundAt = -1;
				// Searching from the top picks the most recent record of dest.
				for (int i = this.screenHistory.Count - 1; i >= 0; i--)
				{
					if (this.screenHistory[i].Screen == dest)
					{
						foundAt = i;
						break;
					}
				}

				// A back move to a screen with no record leaves the history as it is.
				if (foundAt == -1)
				{
					return;
				}
				// Passing Count - foundAt makes goBack drop every entry above foundAt: with 5
				// entries and dest at index 2, two are removed and dest is on top.
				this.goBack(this.screenHistory.Count - foundAt);

			}



		}

		/// <summary>
		/// Called only for moves to HOME. Besides emptying both collections, it clears the current
		/// shelf and the activation, deactivation and synchronization flags that the handlers set.
		/// </summary>
		private void cleanup(ApplicationState state)
		{
			this.screenHistory.Clear();
			this.screenToUrlMapping.Clear();
			state.ActivationInProgress = false;
			state.CurrentShelf = null;
			state.DeactivationInProgress = false;
			state.SynchronizationInProgress = false;
		}

		/// <summary>
		/// Rules are keyed on the destination: staying on the same screen and going HOME always
		/// pass, and a destination without a case fails. Because stateTransition also tries each
		/// rule in reverse, a failed forward move may still succeed as a back move. For example,
		/// EPUB to APPLICATION fails forward but passes because APPLICATION to EPUB is allowed.
		/// </summary>
		private bool validateTransition(ApplicationState state, ApplicationScreen current, ApplicationScreen dest)
		{

			if (dest == current)
			{
				return true;
			}

			switch (dest)
			{
				case (ApplicationScreen.HOME):
					return true;

				case (ApplicationScreen.BOOK_LIST):
				case (ApplicationScreen.PAPER_LIST):
				case (ApplicationScreen.APPLICATION_LIST):
					return current == ApplicationScreen.HOME || current == ApplicationScreen.RECENTLY_USED;
				case (ApplicationScreen.PAPER_ISSUE_LIST):
					return current == ApplicationScreen.PAPER_LIST;
				case (ApplicationScreen.SEARCH_RESULTS):
					// Open from every screen except the catalogue root, synchronization, the wall
					// and the application, ePub, paper and notepad screens.
					return (current != ApplicationScreen.CATALOGUE
							&& current != ApplicationScreen.SYNCHRONIZATION
							&& current != ApplicationScreen.APPLICATION
							&& current != ApplicationScreen.EPUB
							&& current != ApplicationScreen.WALL
							&& current != ApplicationScreen.PAPER
							&& current != ApplicationScreen.NOTEPAD
					);
				case (ApplicationScreen.RECENTLY_USED):
					return current == ApplicationScreen.HOME || current == ApplicationScreen.SYNCHRONIZATION;
				case (ApplicationScreen.SHELVES):
				case (ApplicationScreen.SETTINGS):
				case (ApplicationScreen.SYNCHRONIZATION):
					return current == ApplicationScreen.HOME;
				case (ApplicationScreen.SHELF_ITEMS):
					return current == ApplicationScreen.SHELVES;
				case (ApplicationScreen.WALL):
					return current == ApplicationScreen.HOME || current == ApplicationScreen.SYNCHRONIZATION;
				// Of the three reading screens, EPUB and PAPER can each be entered from
				// APPLICATION but not from each other, and APPLICATION from neither; only
				// APPLICATION is reachable from WALL.
				case (ApplicationScreen.EPUB):
					return (current != ApplicationScreen.CATALOGUE
							&& current != ApplicationScreen.SYNCHRONIZATION
							&& current != ApplicationScreen.WALL
							&& current != ApplicationScreen.PAPER
							);
				case (ApplicationScreen.APPLICATION):
					return (current != ApplicationScreen.CATALOGUE
							&& current != ApplicationScreen.SYNCHRONIZATION
							&& current != ApplicationScreen.EPUB
							&& current != ApplicationScreen.PAPER
							);
				case (ApplicationScreen.PAPER):
					return (current != ApplicationScreen.CATALOGUE
							&& current != ApplicationScreen.SYNCHRONIZATION
							&& current != ApplicationScreen.WALL
							&& current != ApplicationScreen.EPUB
					);

				case (ApplicationScreen.LOGIN):
					return (current == ApplicationScreen.SETTINGS || current == ApplicationScreen.ACTIVATION);
				// ACTIVATION never passes forward, yet stateTransition still accepts it as a back
				// move from any screen reachable from ACTIVATION, such as HOME or LOGIN.
				case (ApplicationScreen.ACTIVATION):
					return false;
				case (ApplicationScreen.NOTEPAD):
					return (current != ApplicationScreen.CATALOGUE
						&& current != ApplicationScreen.SYNCHRONIZATION
						&& current != ApplicationScreen.WALL
						&& current != ApplicationScreen.CATALOGUE_SEARCH_RESULTS
						);
				// The catalogue root is closed to settings, synchronization, its own sub-screens,
				// the wall, login and activation, and open from any other screen.
				case (ApplicationScreen.CATALOGUE):
					switch (current)
					{
						case (ApplicationScreen.SETTINGS):
						case (ApplicationScreen.SYNCHRONIZATION):
						case (ApplicationScreen.CATALOGUE_BOOKS):
						case (ApplicationScreen.CATALOGUE_APPS):
						case (ApplicationScreen.CATALOGUE_PAPERS):
						case (ApplicationScreen.CATALOGUE_SEARCH_RESULTS):
						case (ApplicationScreen.CATALOGUE_ITEM_DETAILS):
						case (ApplicationScreen.CATALOGUE_GENRES_LIST):
						case (ApplicationScreen.CATALOGUE_GENRE_ITEMS):
						case (ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE_LIST):
						case (ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE):
						case (ApplicationScreen.WALL):
						case (ApplicationScreen.LOGIN):
						case (ApplicationScreen.ACTIVATION):
							return false;
						default:
							return true;
					}
				// Uses the same list as CATALOGUE, so a direct move between two sections fails
				// both ways and stateTransition throws.
				case (ApplicationScreen.CATALOGUE_BOOKS):
				case (ApplicationScreen.CATALOGUE_APPS):
				case (ApplicationScreen.CATALOGUE_PAPERS):
					switch (current)
					{
						case (ApplicationScreen.SETTINGS):
						case (ApplicationScreen.SYNCHRONIZATION):
						case (ApplicationScreen.CATALOGUE_BOOKS):
						case (ApplicationScreen.CATALOGUE_APPS):
						case (ApplicationScreen.CATALOGUE_PAPERS):
						case (ApplicationScreen.CATALOGUE_SEARCH_RESULTS):
						case (ApplicationScreen.CATALOGUE_ITEM_DETAILS):
						case (ApplicationScreen.CATALOGUE_GENRES_LIST):
						case (ApplicationScreen.CATALOGUE_GENRE_ITEMS):
						case (ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE_LIST):
						case (ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE):
						case (ApplicationScreen.WALL):
						case (ApplicationScreen.LOGIN):
						case (ApplicationScreen.ACTIVATION):
							return false;
						default:
							return true;
					}
				case (ApplicationScreen.CATALOGUE_SEARCH_RESULTS):
					switch (current)
					{
						case (ApplicationScreen.CATALOGUE_BOOKS):
						case (ApplicationScreen.CATALOGUE_APPS):
						case (ApplicationScreen.CATALOGUE_PAPERS):
						case (ApplicationScreen.CATALOGUE_SEARCH_RESULTS):
							return true;
						default:
							return false;
					}

				case (ApplicationScreen.CATALOGUE_GENRES_LIST):
					switch (current)
					{
						case (ApplicationScreen.CATALOGUE_BOOKS):
						case (ApplicationScreen.CATALOGUE_APPS):
						case (ApplicationScreen.CATALOGUE_PAPERS):
						case (ApplicationScreen.CATALOGUE_SEARCH_RESULTS):
						case (ApplicationScreen.CATALOGUE_ITEM_DETAILS):
							return true;
						default:
							return false;
					}
				case ApplicationScreen.CATALOGUE_GENRE_ITEMS:
					switch (current)
					{
						case ApplicationScreen.CATALOGUE_BOOKS:
						case ApplicationScreen.CATALOGUE_APPS:
						case ApplicationScreen.CATALOGUE_PAPERS:
						case ApplicationScreen.CATALOGUE_SEARCH_RESULTS:
						case ApplicationScreen.CATALOGUE_ITEM_DETAILS:
						case ApplicationScreen.CATALOGUE_GENRES_LIST:
							return true;
						default:
							return false;
					}
				// Reachable from the local item lists and shelves, every catalogue screen except
				// the genres list and the two archive screens, and the three reading screens.
				case ApplicationScreen.CATALOGUE_ITEM_DETAILS:
					switch (current)
					{
						case ApplicationScreen.SEARCH_RESULTS:
						case ApplicationScreen.BOOK_LIST:
						case ApplicationScreen.PAPER_LIST:
						case ApplicationScreen.PAPER_ISSUE_LIST:
						case ApplicationScreen.APPLICATION_LIST:
						case ApplicationScreen.RECENTLY_USED:
						case ApplicationScreen.SHELVES:
						case ApplicationScreen.SHELF_ITEMS:
						case ApplicationScreen.CATALOGUE:
						case ApplicationScreen.CATALOGUE_BOOKS:
						case ApplicationScreen.CATALOGUE_APPS:
						case ApplicationScreen.CATALOGUE_PAPERS:
						case ApplicationScreen.CATALOGUE_SEARCH_RESULTS:
						case ApplicationScreen.CATALOGUE_GENRE_ITEMS:
						case ApplicationScreen.EPUB:
						case ApplicationScreen.APPLICATION:
						case ApplicationScreen.PAPER:
							return true;
						default:
							return false;
					}

				case ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE_LIST:
					switch (current)
					{
						case ApplicationScreen.CATALOGUE:
						case ApplicationScreen.CATALOGUE_PAPERS:
						case ApplicationScreen.CATALOGUE_ITEM_DETAILS:
							return true;
						default:
							return false;
					}
				case ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE:
					switch (current)
					{
						case ApplicationScreen.SHELVES:
						case ApplicationScreen.SHELF_ITEMS:
						case ApplicationScreen.CATALOGUE:
						case ApplicationScreen.CATALOGUE_PAPERS:
						case ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE_LIST:
							return true;
						default:
							return false;
					}
				default:
					return false;
			}
		}
	}
}
