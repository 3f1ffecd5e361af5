/*
 * Authentication request that adds client version data to AuthRequest. After the base fields it
 * carries, in order, CoreVersion and UpdaterVersion as Int64, then the platform string and the
 * mono string. Each string is an Int16 byte count followed by its UTF-8 bytes. The reading
 * constructor and ToStream keep the same order.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Packets.Requests;

namespace Ralmetra.Core.Comm.Version_4.Packets.Requests
{
#pragma warning disable 612, 618
  [Obsolete("use LoginRequest")]
  public class AuthRequestV4 : AuthRequest
  {
    protected string mono;
    protected int monoLen;

    protected string platform;
    protected int platformLen;

    public long CoreVersion { get; set; }
    public long UpdaterVersion { get; set; }

    public string MonoVersion
    {
      get { return mono; }
      set
      {
        mono = value;
        // The byte count is updated with the string so Length and ToStream agree; null gives 0 and
        // no bytes are written.
        monoLen = mono != null ? System.Text.Encoding.UTF8.GetByteCount(mono) : 0;
      }
    }

    public string PlatformVersion
    {
      get { return platform; }
      set
      {
        platform = value;
        platformLen = platform != null ? System.Text.Encoding.UTF8.GetByteCount(platform) : 0;
      }
    }

    public override uint Length
    {
      get
      {
        // 2 * 8 covers the two Int64 versions and 4 the two Int16 length prefixes. With platform
        // "x" and mono "ab", this adds 16 + 1 + 2 + 4 = 23 bytes to the base length.
        return (uint)(base.Length + 2 * 8 + monoLen + platformLen + 4);
      }
    }

    public AuthRequestV4()
    {
      this.Type = (short)Enums.Commands.AUTH;
    }

    internal protected AuthRequestV4(BinaryReader reader)
      : base(reader)
    {
      CoreVersion = reader.ReadInt64();
      UpdaterVersion = reader.ReadInt64();
      platformLen = reader.ReadInt16();
      // A zero or negative length reads no bytes and leaves the string null.
      if (platformLen > 0)
      {
        byte[] str = reader.ReadBytes(platformLen);
        platform = System.Text.Encoding.UTF8.GetString(str, 0, str.Length);
      }
      monoLen = reader.ReadInt16();
      if (monoLen > 0)
      {
        byte[] str = reader.ReadBytes(monoLen);
        mono = System.Text.Encoding.UTF8.GetString(str, 0, str.Length);
      }
    }

    public override void ToStream(BinaryWriter writer)
    {
      base.ToStream(writer);
      writer.Write(CoreVersion);
      writer.Write(UpdaterVersion);
      // Each byte count must fit in Int16, so at most 32767 bytes per string.
      writer.Write((Int16)(platformLen));
      if (platformLen > 0)
      {
        writer.Write(System.Text.Encoding.UTF8.GetBytes(platform));
      }
      writer.Write((Int16)(monoLen));
      if (monoLen > 0)
      {
        writer.Write(System.Text.Encoding.UTF8.GetBytes(mono));
      }
      writer.Flush();
    }
  }
#pragma warning restore 612, 618
}
