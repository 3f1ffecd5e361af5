/*
 * Encrypts a whole input into an output stream, or a byte array into a new array. It copies in
 * 4096-byte chunks through an EncryptingStream opened on the output with the facade's master key.
 * Disposing that stream at the end of the using block runs its Close, which writes the final
 * padded block and completes the header's length field.
 */
using System.IO;

namespace Ralmetra.Core.Utils.Encryption
{
    public class EncryptionFacade
    {
        private readonly EncryptionKey masterKey;

        public EncryptionFacade(EncryptionKey masterKey)
        {
            this.masterKey = masterKey;
        }

        public byte[] ProcessEncryption(byte[] inputCache)
        {
            var input = new MemoryStream(inputCache);
            // The output starts with the input's length as capacity and grows to hold the header
            // and padding.
            var output = new MemoryStream(inputCache.Length);

            ProcessEncryption(input, output);

            return output.ToArray();
        }

        public void ProcessEncryption(Stream input, Stream output)
        {
            if (output == null)
            {
                throw new System.ArgumentNullException("output");
            }

            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            using (var outputEncrypt = SetupEncodingStream(output))
            {
                int length;
                var buffer = new byte[4096];

                do
                {
                    length = input.Read(buffer, 0, buffer.Length);
                    // The last iteration writes zero bytes, which leaves the pending tail as it
                    // was for Close to finish.
                    outputEncrypt.Write(buffer, 0, length);
                } while (length > 0);

            }
        }

        private EncryptingStream SetupEncodingStream(Stream output)
        {
            EncryptingStream encryptStream = new EncryptingStream(masterKey);
            // open writes the header at once and requires a seekable output.
            encryptStream.open(output);

            return encryptStream;
        }
    }
}
