using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ralmetra.Core.Comm.Unlimited
{
  /// <summary>
  /// Represents a range of regions read inside a particular chapter
  /// </summary>
  [DataContract]
  public class ChapterRegion
  {
    /// <summary>
    /// Separator of word regions
    /// </summary>
    const char SEPARATOR = '^';

    [DataMember]
    Int32? _wordCount;

    [DataMember]
    readonly List<TextRegion> regions = new List<TextRegion>();

    internal IReadRegions _ctx;

    internal ChapterRegion(IReadRegions ctx, string chapterString)
    {
      this._ctx = ctx;
      Parse(chapterString);
    }


    internal ChapterRegion(short idx, int totalWords, int read = 0)
    {
      if (idx < 0)
      {
        throw new ArgumentOutOfRangeException("idx", idx, "must not be negative");
      }
      if (totalWords < 0)
      {
        throw new ArgumentOutOfRangeException("totalWords", totalWords, "must not be negative");
      }
      if (read < 0)
      {
        throw new ArgumentOutOfRangeException("read", read, "must not be negative");
      }
      if (read > totalWords)
      {
        throw new ArgumentException("read must not be greater than totalWords", "read");
      }
      Index = idx;
      TotalWords = totalWords;
      TotalReadWords = read;
    }


    /// <summary>
    /// Get the regions inside this chapter
    /// </summary>
    /// <returns></returns>
    public TextRegion[] GetRegions()
    {
      return regions.ToArray();
    }

    /// <summary>
    /// Parses the chapter from the string
    /// </summary>
    /// <param name="s"></param>
    [Obsolete]
    internal void Parse(string s)
    {
      if (string.IsNullOrEmpty(s)) return;
      // split the string with words
      string[] parts = s.Split(SEPARATOR);
      if (parts.Length < 3) // we have a chapter, total read words and number of regions at least
      {
        throw new ArgumentException(s);
      }
      Index = Int16.Parse(parts[0]);
      int cc = Int32.Parse(parts[1]);
      if (cc != -1)
      {
        TotalWords = cc;
      }

      TotalReadWords = Int32.Parse(parts[2]);
      cc = Int32.Parse(parts[3]);
      if (parts.Length != cc + 4)
      {
        throw new ArgumentException("region count mismatch: " + s);
      }
      for (int i = 4; i < parts.Length; i++)
      {
        TextRegion region = TextRegion.Parse(parts[i]);
        regions.Add(region);
      }
    }

    [Obsolete]
    internal void Serialize(StringBuilder sb)
    {
      sb.Append(Index);
      sb.Append(SEPARATOR);
      sb.Append(TotalWords ?? -1);
      sb.Append(SEPARATOR);
      sb.Append(TotalReadWords);
      sb.Append(SEPARATOR);
      sb.Append(regions.Count);
      foreach (var r in regions)
      {
        sb.Append(SEPARATOR);
        r.Serialize(sb);
      }
    }


    /// <summary>
    /// Gets the zero-based index of this chapter within the book
    /// </summary>
    [DataMember]
    public short Index { get; internal set; }

    internal bool WorkAroundHardSpacesBug { get; set; }

    /// <summary>
    /// Gets or sets the total number of words inside this chapter
    /// </summary>
    public int? TotalWords
    {
      get { return _wordCount; }
      set
      {
        if (value == _wordCount) return;
        _wordCount = value;
        if (_ctx != null)
        {
          _ctx.IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Gets a count of words that are marked as read
    /// </summary>
    [DataMember]
    public int TotalReadWords { get; private set; }

    /// <summary>
    /// Adds the word region to those words marked as read
    /// </summary>
    /// <param name="firstWord">zero-based index of the first words</param>
    /// <param name="lastWord">zero-based index of the last words</param>
    /// <returns>count of words newly added to read. 
    /// If this region intersects an existing world region then the returned count will be a difference between the total read words count
    /// before and after calling this method.</returns>
    public int AddReadRegion(int firstWord, int lastWord)
    {
      return AddReadRegion(firstWord, lastWord, false);
    }

    /// <summary>
    /// Adds the word region to those words marked as read
    /// </summary>
    /// <param name="firstWord">zero-based index of the first words</param>
    /// <param name="lastWord">zero-based index of the last words</param>
    /// <param name="flexibleTotalWords">true to setup sum of firstword and lastword as a totalwords argument</param>
    /// <returns>count of words newly added to read. 
    /// If this region intersects an existing world region then the returned count will be a difference between the total read words count
    /// before and after calling this method.</returns>
    public int AddReadRegion(int firstWord, int lastWord, bool flexibleTotalWords)
    {
      if (firstWord < 0)
      {
        throw new ArgumentOutOfRangeException("firstWord");
      }
      if (lastWord < 0)
      {
        throw new ArgumentOutOfRangeException("lastWord");
      }
      if (lastWord < firstWord)
      {
        throw new ArgumentException("lastWord must be >= firstWord");
      }
      if (_wordCount == null)
      {
        throw new InvalidOperationException("cannot add read region while TotalWordCount is not set");
      }

      if (firstWord >= _wordCount)
      {
        if (flexibleTotalWords)
        {
          this.TotalWords = Math.Max(firstWord, lastWord) + 1;
        }
        else 
        {
          if (!WorkAroundHardSpacesBug)
          {
            throw new ArgumentException("firstWord cannot be greater or equal to TotalWordCount");
          }
          else
          {
            // ignore illegal argument
            return 0;
          }
        }

      }

      if (lastWord >= _wordCount)
      {
        lastWord = _wordCount.Value - 1;
      }
      if (lastWord < firstWord)
      {
        return 0;
      }

      var b4 = TotalReadWords;

      TextRegion nReg = new TextRegion { FirstWord = firstWord, LastWord = lastWord };
      TextRegion intersection;
      var index = GetInsertIndex(nReg, 0, regions.Count - 1, out intersection);
      if (intersection == null)
      {
        regions.Insert(index, nReg);
      }
      else
      {
        for (int i = index - 1; i >= 0 && regions[i].IntersectsWith(nReg); i--)
        {
          index = i;
        }
        regions[index] = regions[index].Sum(nReg);
      }
      FlattenRegions();
      UpdateReadWords();
      CheckIsFullyReadNow();
      return TotalReadWords - b4;
    }

    private void UpdateReadWords()
    {
      var orig = TotalReadWords;
      TotalReadWords = this.regions.Sum(r => r.WordCount);
      if (orig != TotalReadWords && _ctx != null)
      {
        _ctx.AddReadWords(TotalReadWords - orig);
      }
    }

    private void CheckIsFullyReadNow()
    {
      if (regions.Count == 1 && this.TotalReadWords == this.TotalWords && _ctx != null)
      {
        // the chapter has gone fully read - let parent know 
        _ctx.MarkAsFullyRead(this);
      }
    }

    private void FlattenRegions()
    {
      var rds = new List<TextRegion>(regions.Count);
      rds.Add(regions[0]);
      var lst = regions[0];
      for (int i = 1; i < regions.Count; i++)
      {
        var cur = regions[i];
        if (lst.IntersectsWith(cur))
        {
          // merge intersecting regions
          lst.LastWord = Math.Max(cur.LastWord, lst.LastWord);
        }
        else if (cur.FirstWord == lst.LastWord + 1)
        {
          // detected adjacent interval
          lst.LastWord = cur.LastWord;
        }
        else if (!lst.Contains(cur))
        {
          rds.Add(cur);
          lst = cur;
        }

      }
      if (regions.Count != rds.Count && _ctx != null)
      {
        _ctx.IsDirty = true;
      }
      regions.Clear();
      regions.AddRange(rds);
    }

    /// <summary>
    /// Finds the index where the region should be added or at least an index where an intersection has 
    /// been detected.
    /// </summary>
    /// <param name="region"></param>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <param name="intersection"></param>
    /// <returns></returns>
    private int GetInsertIndex(TextRegion region, int start, int end, out TextRegion intersection)
    {
      intersection = null;
      if (end < start)
      {
        return start;
      }
      if (end == start)
      {
        var t = regions[start];
        intersection = t.Intersect(region);
        if (t.CompareTo(region) == 1)
        {
          return start + 1;
        }
        return start;
      }
      var s = (start + end) / 2;
      var r = regions[s];
      var diff = r.CompareTo(region);
      if (diff == 0)
      {
        intersection = r;
        return s;
      }
      if (end - start == 1)
      {
        s++;
      }
      if (diff > 0)
      {
        if (s == start)
        {
          s++;
        }
        return GetInsertIndex(region, s, end, out intersection);
      }
      if (s == end)
      {
        s--;
      }
      return GetInsertIndex(region, start, s, out intersection);
    }

    internal ChapterRegion Diff(ChapterRegion region)
    {
      ChapterRegion result = new ChapterRegion(this.Index, this.TotalWords ?? int.MaxValue);

      var regions = region.GetRegions();
      var events = new List<TextRegion>(2);

      foreach (var my_reg in this.regions)
      {
        events.Clear();
        bool isexact = false;
        TextRegion notexact = null;
        foreach (var read_reg in regions)
        {
          if (read_reg.LastWord >= my_reg.FirstWord) // <-- optimization (we assume that read regions are crem ordered, so we dont have to scan the whole lot
          {
            if (read_reg.FirstWord > my_reg.LastWord) break;

            if (read_reg.FirstWord == my_reg.FirstWord && read_reg.LastWord == my_reg.LastWord)
            {
              isexact = true;
              break;
            }

            var gapStart = notexact == null ? my_reg.FirstWord : notexact.LastWord + 1;
            notexact = read_reg;
            if (read_reg.FirstWord > gapStart)
            {
              events.Add(new TextRegion(gapStart, read_reg.FirstWord - 1));
            }
          }
        }
        if (notexact != null && notexact.LastWord < my_reg.LastWord)
        {
          events.Add(new TextRegion(notexact.LastWord + 1, my_reg.LastWord));
        }
        else if (notexact == null && !isexact)
        {
          events.Add(my_reg);
        }
        foreach (var e in events)
        {
          result.AddReadRegion(e.FirstWord, e.LastWord);
        }
      }

      return result;
    }

  }
}
