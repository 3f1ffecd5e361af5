using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

namespace Ralmetra.Core.Comm.Unlimited
{
  /// <summary>
  /// A run of read words inside a chapter, from FirstWord to LastWord inclusive (zero-based).
  /// Serialized as "first-last".
  /// </summary>
  [DataContract]
  public class TextRegion
  {
    const char SEPARATOR = '-';

    [DataMember]
    public int FirstWord { get; set; }

    [DataMember]
    public int LastWord { get; set; }

    public int WordCount
    {
      get { return LastWord - FirstWord + 1; }
    }

    public TextRegion() { }

    public TextRegion(int firstWord, int lastWord)
    {
      FirstWord = firstWord;
      LastWord = lastWord;
    }

    public bool IntersectsWith(TextRegion other)
    {
      return FirstWord <= other.LastWord && other.FirstWord <= LastWord;
    }

    public bool Contains(TextRegion other)
    {
      return FirstWord <= other.FirstWord && other.LastWord <= LastWord;
    }

    /// <summary>
    /// The common words of both regions, or null when they do not intersect.
    /// </summary>
    public TextRegion Intersect(TextRegion other)
    {
      if (!IntersectsWith(other)) return null;
      return new TextRegion(Math.Max(FirstWord, other.FirstWord), Math.Min(LastWord, other.LastWord));
    }

    /// <summary>
    /// The region spanning both regions.
    /// </summary>
    public TextRegion Sum(TextRegion other)
    {
      return new TextRegion(Math.Min(FirstWord, other.FirstWord), Math.Max(LastWord, other.LastWord));
    }

    /// <summary>
    /// 1 when this region lies wholly before the other, -1 when wholly after it, 0 when they
    /// intersect: the sign tells on which side of this region the other one goes.
    /// </summary>
    public int CompareTo(TextRegion other)
    {
      if (LastWord < other.FirstWord) return 1;
      if (FirstWord > other.LastWord) return -1;
      return 0;
    }

    internal void Serialize(StringBuilder sb)
    {
      sb.Append(FirstWord.ToString(CultureInfo.InvariantCulture));
      sb.Append(SEPARATOR);
      sb.Append(LastWord.ToString(CultureInfo.InvariantCulture));
    }

    internal static TextRegion Parse(string s)
    {
      var parts = s.Split(SEPARATOR);
      if (parts.Length != 2)
      {
        throw new ArgumentException("not a text region: " + s);
      }
      return new TextRegion(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture));
    }

    public override string ToString()
    {
      var sb = new StringBuilder();
      Serialize(sb);
      return sb.ToString();
    }
  }
}
