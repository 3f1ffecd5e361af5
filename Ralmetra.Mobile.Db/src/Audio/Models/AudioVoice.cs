using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Mobile.Db.DataAccess;
using Optional;
using Optional.Collections;
using PropertyChanged;
using Realms;
using System;

namespace Ralmetra.Mobile.Db.Audio.Models;

/// <summary>
/// Audio model introduced in v6.0
/// </summary>
[Preserve(AllMembers = true)]
internal class AudioVoice : RealmObject, IAudioVoice
{
    /// <summary>
    /// Local audio unique id for v6.0
    /// </summary>
    [PrimaryKey]
    [DoNotNotify]
    [Preserve]
    public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

    /// <inheritdoc />
    [Ignored]
    public Guid LocalId
    {
        get
        {
            // Guid.Empty doubles as "not parsed yet", so a stored empty GUID is parsed again on
            // every read. A null LocalIdValue yields Guid.Empty, and a string that is not a GUID
            // makes Guid.Parse throw.
            if (_localId.ValueOr(Guid.Empty) == Guid.Empty)
            {
                _localId = LocalIdValue.SomeNotNull().Map(Guid.Parse);
            }
            return _localId.ValueOr(Guid.Empty);
        }
    }

    /// <summary>
    /// Cache for LocalId. The field is never written to the realm, so each object instance parses
    /// the key again once.
    /// </summary>
    private Option<Guid> _localId = Option.None<Guid>();

    /// <summary>
    /// Remote audio unique id
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public long AudiobookRemoteId { get; set; }

    /// <summary>
    /// A null value means no linked ebook, and EbookRemoteId then gives None.
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public long? EbookRemoteIdValue { get; set; }

    /// <inheritdoc />
    public Optional.Option<long> EbookRemoteId => EbookRemoteIdValue.ToOption();

    /// <summary>
    /// Audiobook <see cref="AvailableAudioData.LectorName"/>
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public string? LectorName { get; set; }

    /// <summary>
    /// Indicates whether we use artificial voice
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public bool IsArtificial { get; set; }

    /// <summary>
    /// Indicates whether backend is about to generate it
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public bool NeedsGeneration { get; set; }

    /// <inheritdoc />
    [Ignored]
    public bool WaitingForAudioGeneration { get; set; }

    /// <summary>
    /// Indicates whether we use part of unlimited subscription to download
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public bool IsUnlimited { get; set; }

    [DoNotNotify]
    [Preserve]
    public long AudiobookVersion { get; set; }

    /// <summary>
    /// The last time when package was checked if there is an update
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public DateTimeOffset LastUpdateCheckDateTime { get; set; }

    /// <summary>
    /// Indicates whether this was downloaded as the latest voice at the moment of downloading ebook
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public bool IsDefault { get; set; }

    /// <summary>
    /// Indicates voice that couldn't be updated automatically
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public bool RequireManualUpdate { get; set; }

    /// <summary>
    /// Indicates whether user was notified this is default <see cref="IsDefault"/>, NOT about update <see cref="RequireManualUpdate"/>
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public bool UserWasNotified { get; set; }

    /// <summary>
    /// Indicates whether user wasn't notified about downloading new synchrobook of package was cancelled and needs to be rechecked
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public bool RequireNotification { get; set; }

    /// <summary>
    /// Indicates whether user has different voices for the ebooks and audios
    /// </summary>
    [DoNotNotify]
    [Preserve]
    public bool Conflict { get; set; }

    public void MarkAsNotified()
    {
        this.Write(() => RequireNotification = false);
    }

    public void OnSynchrobookConflictResolved()
    {
        this.Write(() => Conflict = false);
    }

    public void OnSynchrobookConflict()
    {
        this.Write(() => Conflict = true);
    }

    public void OnUpdateChecked()
    {
        // This stores local time with its offset.
        this.Write(() => LastUpdateCheckDateTime = DateTimeOffset.Now);
    }

    public void OnUserWasNotified()
    {
        this.Write(() => UserWasNotified = true);
    }

    public void OnUserWasNotNotified()
    {
        this.Write(() => UserWasNotified = false);
    }

    public void MarkAsUpdated()
    {
        this.Write(() => RequireManualUpdate = false);
    }

    public void MakeNotDefault()
    {
        this.Write(() => IsDefault = false);
    }

    public void SetDefault()
    {
        // An object that is not in a realm yet, such as one built by AudioVoiceFactory, is set
        // directly. Every other setter here always goes through Write.
        if (IsManaged)
        {
            this.Write(() => IsDefault = true);
        }
        else
        {
            IsDefault = true;
        }
    }

    public void UpdateEbookConnection(long ebookRemoteId)
    {
        this.Write(() => EbookRemoteIdValue = ebookRemoteId);
    }

    public void UpdateDefault(bool isDefault)
    {
        this.Write(() => IsDefault = isDefault);
    }

    public void OnSynchrobookRequireNotification()
    {
        this.Write(() => RequireNotification = true);
    }

    protected override void OnPropertyChanged(string propertyName)
    {
        base.OnPropertyChanged(propertyName);
        // EbookRemoteId has no storage of its own, so a change to EbookRemoteIdValue is passed on
        // to keep bindings on EbookRemoteId current.
        if (propertyName == nameof(EbookRemoteIdValue))
        {
            RaisePropertyChanged(nameof(EbookRemoteId));
        }
    }

    /// <summary>
    /// Changes everything to be new default, it should be called only in db thread
    /// </summary>
    internal void MakeDefault(bool isManualUpdate = false)
    {
        // All three flags change in one write. UserWasNotified is set so no "now default" notice
        // follows, and RequireManualUpdate is cleared unless isManualUpdate is true.
        this.Write(() =>
       {
           IsDefault = true;
           UserWasNotified = true;
           RequireManualUpdate = isManualUpdate;
       });
    }
}

public static class AudioVoiceFactory
{
    public static IAudioVoice FromAvailableAudioData(AvailableAudioData voice, long ebookId)
    {
        // This returns an unmanaged object with IsDefault false. WaitingForAudioGeneration is
        // [Ignored], so its value is lost once the object is stored.
        return new AudioVoice
        {
            AudiobookRemoteId = voice.AudioId,
            EbookRemoteIdValue = ebookId,
            LectorName = voice.LectorName,
            IsArtificial = voice.IsArtificial,
            NeedsGeneration = voice.NeedsGeneration,
            IsUnlimited = voice.IsUnlimited,
            LastUpdateCheckDateTime = DateTimeOffset.Now,
            WaitingForAudioGeneration = voice.WaitingForAudioGeneration
        };
    }
}
