/*
 * Builds a challenge string of the form "guid|method number" and computes the answer to one. For
 * the Hash method, the answer is MD5Hash.ComputeMD5Hex over the full challenge text followed by an
 * optional salt. Any other method yields null.
 */
using System;

namespace Ralmetra.Core.Utils.Encryption
{
    public class ChallengeResponse
    {
        [Flags]
        public enum MethodType
        {
            Hash = 0x00,
            Other = 0xFF,
        }

        public static string Challenge(MethodType version = MethodType.Hash)
        {
            var guid = System.Guid.NewGuid().ToString();
            return string.Format("{0}|{1}", guid, (int)version);
        }

        public static string ResponseForChallenge(string challenge, string salt = "", MethodType version = MethodType.Hash)
        {
            var challengeItems = challenge.Split('|');

            int versionInt;
            // A method number embedded in the challenge overrides the version argument. A
            // challenge without a parsable number keeps the argument.
            if (challengeItems.Length > 1 && int.TryParse(challengeItems[1], out versionInt))
            {
                version = (MethodType)versionInt;
            }

            if (version == MethodType.Hash)
            {
                return MD5Hash.ComputeMD5Hex(challenge + salt);
            }

            return null;
        }

        public ChallengeResponse() {}
    }
}
