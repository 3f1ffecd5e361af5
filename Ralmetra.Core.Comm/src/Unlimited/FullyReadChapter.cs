using System.Runtime.Serialization;

namespace Ralmetra.Core.Comm.Unlimited
{
  /// <summary>
  /// A chapter whose words have all been read.
  /// </summary>
  [DataContract]
  public class FullyReadChapter
  {
    [DataMember]
    public short Index { get; set; }

    [DataMember]
    public int? TotalWords { get; set; }
  }
}
