/*
 * Applies removals right away (removing from a collection, marking files removed, trashing,
 * removing a collection, marking an audio chapter deleted) and offers an undo through a snackbar.
 * Each pending action is stored in a lock-guarded set. After the given delay, a snackbar is shown
 * with a revert callback and a confirm callback. Whichever callback reaches the set first removes
 * the action, so each action is either reverted or confirmed, never both. Confirming starts the
 * final deletion work for files, trash and audio. CancelRemoveFiles and CancelRemoveAudioFile let
 * other code revert a pending action directly.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Crashlytics;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Player;
using Microsoft.Maui.Controls;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Handlers
{
    using static StringResources;
    using static ObservableFactory;
    public class RevertActionHandler : IRevertActionHandler
    {
        /// <summary>
        /// Identifies a pending action by value. Equality covers the kind and all three optional
        /// ids, so an action rebuilt later from the same ids finds the stored one in the HashSet.
        /// </summary>
        private class ReversibleAction
        {
            /// <summary>
            /// Each factory fills only the ids its kind needs and leaves the rest as Option.None.
            /// </summary>
            public static ReversibleAction RemoveFromCollection(Guid collectionId, Guid publicationId)
                => new ReversibleAction(collectionId.Some(), publicationId.Some(), ReversibleActionKind.RemoveFromCollection);
            public static ReversibleAction RemoveFiles(Guid publicationId)
                => new ReversibleAction(Option.None<Guid>(), publicationId.Some(), ReversibleActionKind.RemoveFiles);

            public static ReversibleAction MoveToTrash(Guid publicationId)
                => new ReversibleAction(Option.None<Guid>(), publicationId.Some(), ReversibleActionKind.MoveToTrash);

            public static ReversibleAction RemoveCollection(Guid collectionId)
                => new ReversibleAction(collectionId.Some(), Option.None<Guid>(), ReversibleActionKind.RemoveCollection);

            /// <summary>
            /// Uses the private constructor, which sets only the audio chapter id and the kind.
            /// </summary>
            public static ReversibleAction RemoveAudioFile(Guid audioChapterId)
                => new ReversibleAction(audioChapterId, ReversibleActionKind.RemoveAudioFile);

            /// <summary>
            /// CancelAction also calls this constructor. It leaves AudioChapterId unset, just as
            /// the RemoveFiles and MoveToTrash factories do, so the rebuilt action compares equal
            /// to the stored one.
            /// </summary>
            protected internal ReversibleAction(Option<Guid> collectionId, Option<Guid> publicationId,
                ReversibleActionKind kind)
            {
                Kind = kind;
                CollectionId = collectionId;
                PublicationId = publicationId;
            }

            private ReversibleAction(Guid audioChapterId, ReversibleActionKind kind)
            {
                AudioChapterId = audioChapterId.Some();
                Kind = kind;
            }

            public ReversibleActionKind Kind { get; }
            public Option<Guid> CollectionId { get; }
            public Option<Guid> PublicationId { get; }
            public Option<Guid> AudioChapterId { get; }

            private bool Equals(ReversibleAction other)
            {
                return Kind == other.Kind && CollectionId.Equals(other.CollectionId) &&
                       PublicationId.Equals(other.PublicationId) && AudioChapterId.Equals(other.AudioChapterId);
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;

                if (ReferenceEquals(this, obj)) return true;

                // Requires the exact runtime type, so an instance of a derived type never equals a
                // base instance.
                if (obj.GetType() != GetType()) return false;


                return Equals((ReversibleAction) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Multiplies by 397 and XORs in each field's hash; unchecked lets the product
                    // wrap instead of throwing. If Kind converts to 2, for example, the start is
                    // 2*397=794, which is XORed with the collection id hash and multiplied by 397
                    // again.
                    var hashCode = ((int) Kind * HashFactor ^ CollectionId.GetHashCode()) * HashFactor;
                    hashCode = (hashCode ^ PublicationId.GetHashCode()) * HashFactor ^ AudioChapterId.GetHashCode();
                    return hashCode;
                }
            }

            public static bool operator ==(ReversibleAction x, ReversibleAction y)
            {
                // The two-argument Equals here is the static object.Equals: two nulls are equal, a
                // single null is not, and otherwise it calls the override above.
                return Equals(x, y);
            }

            public static bool operator !=(ReversibleAction x, ReversibleAction y)
            {
                return !(x == y);
            }
        }

        /// <summary>
        /// Built on first access of Instance and resolves its services from the global container.
        /// </summary>
        private static readonly Lazy<IRevertActionHandler> _instance = new Lazy<IRevertActionHandler>(() =>
            new RevertActionHandler(IoCContainer.Instance));

        private const int HashFactor = 397;
        /// <summary>
        /// Guards _reversibleActions, because timer, snackbar and external cancel calls can reach
        /// it from different threads.
        /// </summary>
        private readonly object _actionSync = new object();
        /// <summary>
        /// Holds the actions not yet confirmed or reverted. Adding an equal action again is a
        /// no-op, so duplicates share one entry.
        /// </summary>
        private readonly HashSet<ReversibleAction> _reversibleActions = new HashSet<ReversibleAction>();
        private readonly ISnackBarService _snackBarService;
        private readonly ICollectionService _collectionService;

        public static IRevertActionHandler Instance => _instance.Value;

        private RevertActionHandler(IContainer container)
        {
            _snackBarService = container.Resolve<ISnackBarService>();
            _collectionService = container.Resolve<ICollectionService>();
        }

        /// <summary>
        /// Builds an action equal to the one from ShowRemoveFilesSnack. Unlike
        /// CancelRemoveAudioFile, it ignores the result and leaves the snackbar visible.
        /// </summary>
        public void CancelRemoveFiles(Guid publicationId)
        {
            OnRevertAction(CancelAction(publicationId, ReversibleActionKind.RemoveFiles));
        }

        private ReversibleAction CancelAction(Guid publicationId, ReversibleActionKind kind)
            => new ReversibleAction(Option.None<Guid>(), publicationId.Some(), kind);

        private ReversibleAction CancelAction(Guid audioChapterId)
            => ReversibleAction.RemoveAudioFile(audioChapterId);

        public void ShowRemoveFromCollectionSnack(Guid collectionId, Guid publicationId, TimeSpan delay)
        {
            // Each removal is applied at once, as the audio file's below; revert undoes it.
            _collectionService.RemovePublicationFromCollection(collectionId, publicationId);
            ShowActionRevertOption(RemovedPublicationFromCollection,
                ReversibleAction.RemoveFromCollection(collectionId, publicationId), delay);
        }

        public void ShowRemoveFilesSnack(Guid publicationId, TimeSpan delay)
        {
            // Only marks the files as removed. RemovePublicationContent runs later, when the
            // action is confirmed.
            IoCContainer.Instance.Resolve<IRemoveFileWorkflow>().MarkAsFileRemoved(publicationId);
            ShowActionRevertOption(RemovedFiles, ReversibleAction.RemoveFiles(publicationId), delay);
        }

        public void ShowMoveToTrashSnack(Guid publicationId, TimeSpan delay)
        {
            // Sets the trashed flag now; ITrashWorkflow.MoveToTrash is called only on confirm.
            IoCContainer.Instance.Resolve<ITrashWorkflow>().MarkAsTrashed(publicationId, isTrashed: true);
            ShowActionRevertOption(MovedToTrash, ReversibleAction.MoveToTrash(publicationId), delay);
        }

        public void ShowRemoveCollectionSnack(Guid collectionId, TimeSpan delay)
        {
            // The collection is removed immediately, so Confirm has nothing left to do for this
            // kind.
            _collectionService.RemoveCollection(collectionId);
            ShowActionRevertOption(CollectionRemoved, ReversibleAction.RemoveCollection(collectionId), delay);
        }

        public void ShowRemoveAudioFileSnack(Guid audioChapterId, TimeSpan delay)
        {
            // Only marks the chapter as deleted; the audio file is removed on confirm.
            IoCContainer.Instance.Resolve<IAudioContentService>().MarkAudioChapterAsDeleted(audioChapterId);
            ShowActionRevertOption(RemovedFiles, ReversibleAction.RemoveAudioFile(audioChapterId), delay);
        }

        /// <summary>
        /// Returns true only when the action was still pending and has now been reverted.
        /// </summary>
        public bool CancelRemoveAudioFile(Guid audioChapterId)
        {
            this.LogDebug($"Trying to cancel remove audio file with id {audioChapterId}");

            if (OnRevertAction(CancelAction(audioChapterId)))
            {
                // The shown snackbar belongs to an action that is no longer pending, so it is
                // dismissed.
                _snackBarService.DismissSnackBar();
                return true;
            }

            return false;
        }

        private void ShowActionRevertOption(string message, ReversibleAction actionToReversible, TimeSpan delay)
        {
            // A TimeSpan is never null, so SomeNotNull always yields Some and the timer path below
            // runs.
            ShowActionRevertOption(message, actionToReversible, delay.SomeNotNull());
        }

        private void ShowActionRevertOption(string message, ReversibleAction actionToReversible,
            Option<TimeSpan> delayOrNone)
        {
            lock (_actionSync)
            {
                // The action is registered before the delay starts, so a cancel call made during
                // the delay already finds it.
                _reversibleActions.Add(actionToReversible);
            }

            delayOrNone.Match(delay =>
            {
                // The timer fires once after the delay. The snackbar is then shown via
                // RunInTaskObserveOnUI.
                Observable.Timer(delay)
                    .RunInTaskObserveOnUI()
                    .Subscribe(_ => ShowActionToRevert(message, actionToReversible));
            }, () => { ShowActionToRevert(message, actionToReversible); });
        }

        private void ShowActionToRevert(string message, ReversibleAction action)
        {
            // The first callback is the undo and the second is the confirmation; OnRevertAction
            // and OnConfirm both remove the action from the set under the same lock.
            _snackBarService.ShowSnackBar(message, () => { OnRevertAction(action); },
                () => { OnConfirm(action); });
        }

        private void OnConfirm(ReversibleAction action)
        {
            lock (_actionSync)
            {
                // Confirms only if the action is still in the set; an action already reverted is
                // skipped.
                if (_reversibleActions.Remove(action))
                {
                    Confirm(action);

                    this.LogDebug($"Action with id {action.AudioChapterId} confirmed");
                }
            }
        }

        private void Confirm(ReversibleAction action)
        {
            // A missing publication id becomes Guid.Empty; only the trash and file kinds use it.
            var publicationId = action.PublicationId.ValueOr(Guid.Empty);

            switch (action.Kind)
            {
                case ReversibleActionKind.MoveToTrash:
                    ConfirmMovingToTrash(publicationId);
                    break;
                case ReversibleActionKind.RemoveFiles:
                    ConfirmRemovingFiles(publicationId);
                    break;
                case ReversibleActionKind.RemoveAudioFile:
                    ConfirmRemovingAudioFile(action.AudioChapterId);

                    this.LogDebug($"Action with audio chapter id {action.AudioChapterId} confirmed");
                    break;
                // These removals were applied fully when the snack was requested, so nothing
                // remains to finish.
                case ReversibleActionKind.RemoveFromCollection:
                case ReversibleActionKind.RemoveCollection:
                    break;
                default:
                    // Any kind not listed above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ConfirmRemovingFiles(Guid publicationId)
        {
            // The deletion is wrapped with CreateUnit and RunInTask; the empty Subscribe is what
            // starts it.
            CreateUnit(() =>
            {
                var localRemoveFilesWorkflow = IoCContainer.Instance.Resolve<IRemoveFileWorkflow>();
                localRemoveFilesWorkflow.RemovePublicationContent(publicationId);
            }).RunInTask().Subscribe();
        }

        private void ConfirmMovingToTrash(Guid publicationId)
        {
            CreateUnit(() =>
            {
                var trashWorkflow = IoCContainer.Instance.Resolve<ITrashWorkflow>();

                var dataProvider = IoCContainer.Instance.Resolve<IRealmFactory>();

                // The trashed flag is read again when confirmation runs, and the move happens only
                // if it is still set. ValueOrFailure throws when no publication has this id.
                var isTrashed = dataProvider.GetById<IPublication, bool>(publicationId, p => p.IsTrashed)
                    .ValueOrFailure();

                if (isTrashed)
                {
                    //nie usuwamy z Realm bo usuwaja pozniej przy synchronizacji
                    trashWorkflow.MoveToTrash(publicationId);
                }
            }).RunInTask().Subscribe();
        }

        private void ConfirmRemovingAudioFile(Option<Guid> audioChapterIdOption)
        {
            // Does nothing when the action carries no audio chapter id.
            audioChapterIdOption.MatchSome(audioChapterId =>
            {
                CreateUnit(() =>
                {
                    var audioChapterWorkflow = IoCContainer.Instance.Resolve<IAudioContentService>();
                    audioChapterWorkflow.RemoveAudioFile(audioChapterId);
                }).RunInTask().Subscribe();
            });
        }

        private bool OnRevertAction(ReversibleAction action)
        {
            lock (_actionSync)
            {
                // Failing to remove the action means it was already confirmed or reverted, so
                // nothing is undone and false is returned.
                if (_reversibleActions.Remove(action))
                {
                    this.LogDebug($"Reverting audio file with id {action.AudioChapterId}");

                    // Revert runs while the lock is still held, so a confirm for the same action
                    // waits until the undo has finished.
                    Revert(action);
                    return true;
                }

                this.LogDebug($"There is no audio chapter to cancel with id {action.AudioChapterId}");

                return false;
            }
        }

        private void Revert(ReversibleAction action)
        {
            // Ids the action lacks become Guid.Empty.
            var publicationId = action.PublicationId.ValueOr(Guid.Empty);
            var collectionId = action.CollectionId.ValueOr(Guid.Empty);
            var audioChapterId = action.AudioChapterId.ValueOr(Guid.Empty);

            switch (action.Kind)
            {
                case ReversibleActionKind.RemoveCollection:
                    // These guards return without undoing anything. The action has already left
                    // the set by then, so OnRevertAction still returns true.
                    if (collectionId == Guid.Empty) return;
                    RevertRemovingCollection(collectionId);
                    break;
                case ReversibleActionKind.RemoveFromCollection:
                    if (publicationId == Guid.Empty || collectionId == Guid.Empty) return;
                    _collectionService.RestorePublicationToCollection(collectionId, publicationId);
                    break;
                case ReversibleActionKind.MoveToTrash:
                    if (publicationId == Guid.Empty) return;
                    RevertMovingToTrash(publicationId);
                    break;
                case ReversibleActionKind.RemoveFiles:
                    RevertRemovingFiles(publicationId);
                    break;
                case ReversibleActionKind.RemoveAudioFile:
                    RevertRemovingAudioFile(audioChapterId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void RevertRemovingCollection(Guid collectionId)
        {
            _collectionService.RevertRemovingCollection(collectionId);
        }

        private void RevertRemovingFiles(Guid publicationId)
        {
            var removeFilesWorkflow = IoCContainer.Instance.Resolve<IRemoveFileWorkflow>();
            removeFilesWorkflow.RevertRemovingFiles(publicationId);
        }

        private void RevertMovingToTrash(Guid publicationId)
        {
            var trashWorkflow = IoCContainer.Instance.Resolve<ITrashWorkflow>();
            // Clears the trashed flag that ShowMoveToTrashSnack set.
            trashWorkflow.MarkAsTrashed(publicationId, isTrashed: false);
        }

        private void RevertRemovingAudioFile(Guid audioChapterId)
        {
            var audioContentService = IoCContainer.Instance.Resolve<IAudioContentService>();
            // Undoes MarkAudioChapterAsDeleted by restoring the chapter's download progress.
            audioContentService.RestoreAudioChapterDownloadProgress(audioChapterId);
        }
    }
}
