/*
 * Tracks which words of a book's chapters have been read, as partial chapters with read regions
 * plus fully read chapters kept by subclasses, and counts words read per session and in total. A
 * caller enters a chapter with EnteredChapter and then reports word ranges through ReadWords; a
 * chapter that becomes fully read leaves the partial set. Mutations lock one sessionLock object,
 * which Lock and Unlock also expose. IsDirty and TimeStampUtc record unsaved changes, which
 * subclasses persist through Parse and Serialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;


namespace Ralmetra.Core.Comm.Unlimited
{
  /// <summary>
  /// Base
  /// </summary>
  [DataContract]
  public abstract class BaseReadRegions : IReadRegions
  {
    /// <summary>
    /// Flags whether the regions have been changed
    /// </summary>
    [DataMember]
    bool _dirty = false;

    protected BaseReadRegions()
    {
      InitializeFields();
    }

    protected BaseReadRegions(string data, bool throwOnSerializationError)
      : this()
    {
      Parse(data, throwOnSerializationError);
    }

    /// <summary>
    /// Initializes fields
    /// </summary>
    public void InitializeFields()
    {
      // The lock is created only once, so repeated calls keep the existing object and a lock that
      // is already held stays valid.
      if (sessionLock == null)
      {
        sessionLock = new Object();
      }
    }


    /// <summary>
    /// Locks the object
    /// </summary>
    public void Lock()
    {
      // Takes the same monitor the members use internally. Monitors are reentrant, so the holder
      // can still call those members on the same thread, and every Lock needs a matching Unlock on
      // that thread.
      Monitor.Enter(this.sessionLock);
    }


    /// <summary>
    /// Unlocks the object
    /// </summary>
    public void Unlock()
    {
      Monitor.Exit(this.sessionLock);
    }



    /// <summary>
    /// Gets or sets a value indicating whether the region being this instance are flagged as "Dirty"
    /// meaning that the regions shoudl be saved to disk
    /// </summary>
    public bool IsDirty
    {
      get { lock (sessionLock) { return _dirty; } }
      set
      {
        // Only marking dirty refreshes TimeStampUtc; clearing the flag keeps the last time stamp.
        // Unlike the getter, the setter takes no lock.
        if (value)
        {
          TimeStampUtc = DateTime.UtcNow;
        }
        _dirty = value;
      }
    }


    /// <summary>
    /// Called on deserialization
    /// </summary>
    /// <param name="ctx"></param>
    [OnDeserializing]
    void OnDeserialization(StreamingContext ctx)
    {
      // This will ensure that ssession locking is initialized on deserialzation. 
      // The ssession lock flag are not serialized/deserialzied 
      InitializeFields();
    }



    protected Object sessionLock { get; private set; }

    public void ResetCurrentSession()
    {
      // Clears only the session counter and the dirty flag; TotalWordsRead and TimeStampUtc keep
      // their values.
      lock (sessionLock)
      {
        CurrentSessionWordsRead = 0;
        IsDirty = false;
      }
    }

    public void AddReadWords(int words)
    {
      if (words < 0)
      {
        throw new ArgumentOutOfRangeException("words", "must not be negative");
      }
      if (words == 0)
      {
        return;
      }
      lock (sessionLock)
      {
        // With 10 session words and 100 in total, adding 5 gives 15 and 105 and marks the regions
        // dirty with a new time stamp.
        CurrentSessionWordsRead += words;
        TotalWordsRead += words;
        IsDirty = true;
      }
    }

    /// <summary>
    /// Gets the number of words added in this session
    /// </summary>
    public int CurrentSessionWordsRead { get; protected set; }

    /// <summary>
    /// Gets the total number of words read inclusive the words added in this session
    /// </summary>
    [DataMember]
    public int TotalWordsRead { get; protected set; }

    /// <summary>
    /// Gets the date and time of the last change
    /// </summary>
    [DataMember]
    public DateTime? TimeStampUtc { get; protected set; }

    /// <summary>
    /// Gets tha partial chapters
    /// </summary>

    [DataMember(Name = "partialChapters")]
    protected List<KeyValue<short, ChapterRegion>> partialChaptersDataMember
    {
      get
      {
        // Data contract form of partialChapters as a list of key and value pairs. Chapters whose
        // TotalWords is zero or less are left out, so they are never saved.
        return (partialChapters == null
            ? new List<KeyValue<short, ChapterRegion>>()
            : partialChapters.Keys.Select(item => new KeyValue<short, ChapterRegion>(item, partialChapters[item]))
        ).Where(kv => kv.Value.TotalWords > 0).ToList();
      }
      set
      {
        // On deserialization the field initializer has not run, so the dictionary may have to be
        // created here. A duplicate key in the list makes Dictionary.Add throw ArgumentException.
        if (partialChapters == null)
          partialChapters = new Dictionary<short, ChapterRegion>();
        else
          partialChapters.Clear();
        if (value != null)
          value.ForEach(item => partialChapters.Add(item.Key, item.Value));
      }
    }

    protected Dictionary<short, ChapterRegion> partialChapters = new Dictionary<short, ChapterRegion>();

    /// <summary>
    /// Not a data member, so after deserialization no chapter is current until EnteredChapter is
    /// called.
    /// </summary>
    short? currChapterIdx = null;

    public short? CurrChapterIdx
    {
      get { return currChapterIdx; }
    }

    [Serializable]
    public class KeyValue<TKey, TValue>
    {
      [DataMember(Name = "Key")]
      public TKey Key;

      [DataMember(Name = "Value")]
      public TValue Value;

      public KeyValue()
      {
      }

      public KeyValue(TKey key, TValue value)
      {
        Key = key;
        Value = value;
      }
    }

    public void EnteredChapter(short idx, int totalWordCount)
    {
      lock (sessionLock)
      {
        // Entering the chapter that is already current changes nothing, even if totalWordCount
        // differs.
        if (currChapterIdx.HasValue && currChapterIdx.Value == idx) return;
        currChapterIdx = idx;
        // The chapter becomes current even when it is already fully read, and later ReadWords
        // calls for it then return 0.
        if (IsChapterFullyRead(idx))
        {
          return;
        }
        if (!partialChapters.ContainsKey(idx))
        {
          partialChapters[idx] = new ChapterRegion(this, null) { Index = idx, TotalWords = totalWordCount };
        }
        if (totalWordCount == 0)
        {
          this.MarkAsFullyRead(partialChapters[idx]);
        }
        else if (partialChapters[idx].TotalWords < totalWordCount)
        {
          // If the stored chapter counts fewer words than now reported, for example 100 stored and
          // 120 given, the existing region gets this flag instead of a new total.
          partialChapters[idx].WorkAroundHardSpacesBug = true;
        }

      }
    }

    public abstract void Parse(string data, bool throwOnSerializationError);
    public abstract string Serialize();

    #region Read word regions management

    public int ReadWords(int firstWordIdx, int lastWordIdx)
    {
      return ReadWords(firstWordIdx, lastWordIdx, false);
    }

    public int ReadWords(int firstWordIdx, int lastWordIdx, bool flexibleTotalWords)
    {
      if (currChapterIdx == null)
      {
        throw new InvalidOperationException("attempt to mark words as read while no chapter is open. Have you forgot to call EnteredChapter method?");
      }
      InitializeFields();
      lock (sessionLock)
      {
        if (IsChapterFullyRead(currChapterIdx.Value))
        {
          return 0;
        }
        // Returns the number of words AddReadRegion newly added for this range. Once the chapter
        // is complete it is dropped from the partial set, so only the subclass's full-chapter
        // record remains.
        var addedWords = partialChapters[currChapterIdx.Value].AddReadRegion(firstWordIdx, lastWordIdx, flexibleTotalWords);
        if (IsChapterFullyRead(currChapterIdx.Value))
        {
          partialChapters.Remove(currChapterIdx.Value);
        }
        return addedWords;
      }
    }

    /// <summary>
    /// Returns a value indicating whether the specified chapter is read fully
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public abstract bool IsChapterFullyRead(short idx);

    /// <summary>
    /// Marks the particular chapter as feully read
    /// </summary>
    /// <param name="ch"></param>
    public abstract void MarkAsFullyRead(ChapterRegion ch);

    /// <summary>
    /// Gets an array of chapters that are fully read
    /// </summary>
    /// <returns>array of indexes of chapters</returns>
    public abstract FullyReadChapter[] GetFullChapters();

    /// <summary>
    /// Gets an array of patrial chapters
    /// </summary>
    /// <returns></returns>

    public ChapterRegion[] GetPartialChapters()
    {
      // Returns a snapshot array without taking the lock; the chapter objects in it are shared,
      // not copied.
      return partialChapters.Values.ToArray();
    }

    /// <summary>
    /// Calculates regions that are new comparing to given regions being an argument
    /// </summary>
    /// <param name="regions"></param>
    /// <returns></returns>
    public abstract IReadRegions Diff(IReadRegions regions);


    #endregion


  }
}
