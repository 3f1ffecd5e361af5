/*
 * Read regions that keep fully read chapters in a list and store everything as JSON through
 * DataContractJsonSerializer. Parse loads data into a temporary instance and copies its members
 * over, and Serialize writes the data members back out. Diff builds new regions holding the read
 * words of this instance that another instance lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Ralmetra.Core.Comm.Unlimited
{
  /// <summary>
  /// The read words of one book: chapters read through and the read regions of the others.
  /// Serialized as the JSON of its data contract.
  /// </summary>
  [DataContract]
  public class ReadRegions : BaseReadRegions
  {
    /// <summary>
    /// Holds at most one entry per chapter index, since MarkAsFullyRead adds one only when none
    /// exists.
    /// </summary>
    [DataMember(Name = "fullChapters")]
    List<FullyReadChapter> fullChapters = new List<FullyReadChapter>();

    public ReadRegions()
    {
    }

    public ReadRegions(string data, bool throwOnSerializationError)
      : base(data, throwOnSerializationError)
    {
    }

    /// <summary>
    /// Replaces the content with the serialized one; bad data throws only when asked to, and
    /// otherwise leaves the regions empty.
    /// </summary>
    public override void Parse(string data, bool throwOnSerializationError)
    {
      // Null or empty data leaves the current content as it is.
      if (string.IsNullOrEmpty(data)) return;
      ReadRegions read;
      try
      {
        using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(data)))
        {
          read = (ReadRegions)new DataContractJsonSerializer(typeof(ReadRegions)).ReadObject(ms);
        }
      }
      catch (Exception)
      {
        // When not rethrowing, the content stays as it was before the call, which after the string
        // constructor is the freshly created state.
        if (throwOnSerializationError) throw;
        return;
      }
      fullChapters = read.fullChapters ?? new List<FullyReadChapter>();
      partialChapters = read.partialChapters;
      foreach (var chapter in partialChapters.Values)
      {
        // The chapters come from the temporary instance, so their back reference is pointed at
        // this one.
        chapter._ctx = this;
      }
      // CurrentSessionWordsRead and the dirty flag are not copied and keep this instance's values.
      TotalWordsRead = read.TotalWordsRead;
      TimeStampUtc = read.TimeStampUtc;
    }

    public override string Serialize()
    {
      using (var ms = new MemoryStream())
      {
        // Writes fullChapters, partialChapters in its list form, the dirty flag, TotalWordsRead
        // and TimeStampUtc; the session count and the current chapter are not written.
        new DataContractJsonSerializer(typeof(ReadRegions)).WriteObject(ms, this);
        return Encoding.UTF8.GetString(ms.ToArray());
      }
    }

    public override bool IsChapterFullyRead(short idx)
    {
      return fullChapters.Any(c => c.Index == idx);
    }

    public override void MarkAsFullyRead(ChapterRegion ch)
    {
      if (IsChapterFullyRead(ch.Index)) return;
      fullChapters.Add(new FullyReadChapter { Index = ch.Index, TotalWords = ch.TotalWords });
      // Repeat calls for the same index change nothing, and the chapter is not removed from
      // partialChapters here.
      IsDirty = true;
    }

    public override FullyReadChapter[] GetFullChapters()
    {
      return fullChapters.ToArray();
    }

    /// <summary>
    /// The words read here that the other regions do not have.
    /// </summary>
    public override IReadRegions Diff(IReadRegions regions)
    {
      var result = new ReadRegions();
      var otherPartial = regions.GetPartialChapters().ToDictionary(c => c.Index);
      // Chapters fully read in the other regions are skipped entirely. A full chapter here with no
      // partial entry there is copied whole.
      foreach (var full in fullChapters.Where(c => !regions.IsChapterFullyRead(c.Index)))
      {
        ChapterRegion other;
        if (!otherPartial.TryGetValue(full.Index, out other))
        {
          result.fullChapters.Add(full);
          continue;
        }
        // Unknown TotalWords counts as int.MaxValue words. For example, chapter 3 read fully here
        // with 100 words but only partly there gives region 0..99, diffed against the other's
        // region for chapter 3.
        var whole = new ChapterRegion(full.Index, full.TotalWords ?? int.MaxValue);
        whole.AddReadRegion(0, (full.TotalWords ?? int.MaxValue) - 1);
        result.partialChapters[full.Index] = whole.Diff(other);
      }
      foreach (var partial in partialChapters.Values.Where(c => !regions.IsChapterFullyRead(c.Index)))
      {
        ChapterRegion other;
        // Partial chapters absent from the other regions go into the result as the same objects,
        // not copies.
        result.partialChapters[partial.Index] = otherPartial.TryGetValue(partial.Index, out other) ? partial.Diff(other) : partial;
      }
      return result;
    }
  }
}
