/*
 * Computes a 20-byte digest of a byte array using the SHA-1 block function. Each call to Hash
 * resets the shared fields (H, the bit-length counters, messageBlock and its index), so one
 * instance can be reused, but not by two callers at the same time. Input bytes are copied into the
 * 64-byte messageBlock. Each time the block fills, ProcessMessageBlock mixes it into the five
 * words of H and sets the index back to zero. The result is the five words of H written out as
 * bytes.
 */
using System;

namespace LorviVio.Licensing
{
    /// <summary>
    /// SHA1 algorithm code.
    /// </summary>
    sealed class SHA1 
    {
        //
        // Security.Cryptography                                       
        //  Class to produce the SHA1 message digest of input data    
        //

        private uint[] H;
        /// <summary>
        /// Low 32 bits of the message length in bits. It grows by 8 for each byte copied and
        /// carries into lengthHigh when it wraps to zero.
        /// </summary>
        private uint lengthLow;
        private uint lengthHigh;
        /// <summary>
        /// Holds the 64-byte block being filled. messageBlockIndex is the next free slot and runs
        /// from 0 to 64.
        /// </summary>
        private byte[] messageBlock;
        private int messageBlockIndex;

        public SHA1()
        {
        }

        public byte[] Hash(byte[] message)
        {
            int i = 0;
            int length;
            int indx;
            byte[] outBuff;


            // These are the standard SHA-1 initial state words. Resetting them here, with the
            // counters and the block, makes each call independent of earlier calls.
            H = new uint[5] { 0x67452301, 0xEFCDAB89, 0x98BADCFE, 0x10325476, 0xC3D2E1F0 };
            lengthLow = 0;
            lengthHigh = 0;
            messageBlock = new byte[64];
            messageBlockIndex = 0;

            // A null message skips the copy loop, so the result is just the initial state written
            // out as bytes.
            if (message != null)
            {
                //Read in the message and the length
                length = message.Length;
                // i walks forward through the message while length counts down, so every byte is
                // read exactly once.
                for (i = 0; length > 0; i++)
                {
                    messageBlock[messageBlockIndex++] = Convert.ToByte(message[i] & 0xFF);
                    lengthLow += 8;
                    lengthLow &= 0xFFFFFFFF;
                    // lengthLow wraps to zero after 2^29 bytes (2^29 × 8 = 2^32 bits), and that
                    // carries one into lengthHigh.
                    if (lengthLow == 0)
                    {
                        lengthHigh++;
                        lengthHigh &= 0xFFFFFFFF;
                        if (lengthHigh == 0)
                        {
                            throw new Exception("The message is too long to be hashed.");
                        }
                    }
                    // A full block is compressed at once. ProcessMessageBlock sets the index back
                    // to 0, so the next byte starts a new block.
                    if (messageBlockIndex == 64)
                    {
                        //we're ready to process the current block...
                        ProcessMessageBlock();
                    }
                    length--;
                }
            }

            outBuff = new byte[20];
            for (indx = 0; indx < 5; indx++)
            {
                // BitConverter uses the platform byte order. On a little-endian machine H[0] =
                // 0x67452301 is written as bytes 01 23 45 67.
                Byte[] toCopy = BitConverter.GetBytes(H[indx]);
                Buffer.BlockCopy(toCopy, 0, outBuff, indx * 4, 4);
            }
            return outBuff;
        }

        private void ProcessMessageBlock()
        {
            // These are the SHA-1 round constants, one for each group of 20 steps.
            uint[] K = 
            {
                0x5A827999,
                0x6ED9EBA1,
                0x8F1BBCDC,
                0xCA62C1D6
        };

            int indx,left,right;
            uint tempVal;

            uint[] W = new uint[80];
            for (indx = 0; indx < 16; indx++)
            {
                // Each schedule word is built big-endian from four block bytes. For example, the
                // bytes 0x01 0x02 0x03 0x04 give W[0] = 0x01020304.
                W[indx] = ((uint)messageBlock[indx * 4]) << 24;
                W[indx] |= ((uint)messageBlock[indx * 4 + 1]) << 16;
                W[indx] |= ((uint)messageBlock[indx * 4 + 2]) << 8;
                W[indx] |= ((uint)messageBlock[indx * 4 + 3]);
            }
            for (indx = 16; indx < 80; indx++)
            {
                // Words 16 to 79 are the XOR of four earlier words, rotated left by 1. This is the
                // SHA-1 message expansion.
                W[indx] = CircularShift(1, W[indx - 3] ^ W[indx - 8] ^ W[indx - 14] ^ W[indx - 16]);
            }
            // The five working values are kept as int and cast to uint for the arithmetic.
            // Overflow simply wraps because the code is unchecked.
            left = (int)H[0];
            right = (int)H[1];
            int mid = (int)H[2];
            int tmp = (int)H[3];
            int lst = (int)H[4];

            //Logical functions required
            for (indx = 0; indx < 20; indx++)
            {
                // Steps 0–19 use the choose function: for each bit, right selects mid when 1 and
                // tmp when 0.
                tempVal = CircularShift(5, (uint)left) +
                  (uint)((right & mid) | ((~right) & tmp)) + (uint)lst + W[indx] + K[0];
                tempVal &= 0xFFFFFFFF;
                lst = tmp;
                tmp = mid;
                mid = (int)CircularShift(30, (uint)right);
                right = left;
                left = (int)tempVal;
            }
            for (indx = 20; indx < 40; indx++)
            {
                // Steps 20–39 and 60–79 use the parity function, which is the XOR of the three
                // middle values.
                tempVal = CircularShift(5, (uint)left) + ((uint)(right ^ mid ^ tmp)) + (uint)lst + W[indx] + K[1];
                tempVal &= 0xFFFFFFFF;
                lst = tmp;
                tmp = mid;
                mid = (int)CircularShift(30, (uint)right);
                right = left;
                left = (int)tempVal;
            }
            for (indx = 40; indx < 60; indx++)
            {
                // Steps 40–59 use the majority function: each result bit is the value held by at
                // least two of right, mid and tmp.
                tempVal = CircularShift(5, (uint)left) +
                  (uint)((right & mid) | (right & tmp) | (mid & tmp)) + (uint)lst + W[indx] + K[2];
                tempVal &= 0xFFFFFFFF;
                lst = tmp;
                tmp = mid;
                mid = (int)CircularShift(30, (uint)right);
                right = left;
                left = (int)tempVal;
            }
            for (indx = 60; indx < 80; indx++)
            {
                tempVal = CircularShift(5, (uint)left) + ((uint)(right ^ mid ^ tmp)) + (uint)lst + W[indx] + K[3];
                tempVal &= 0xFFFFFFFF;
                lst = tmp;
                tmp = mid;
                mid = (int)CircularShift(30, (uint)right);
                right = left;
                left = (int)tempVal;
            }
            // The working values are added back into the state. This chains each block into the
            // next.
            H[0] = (H[0] + (uint)left) & 0xFFFFFFFF;
            H[1] = (H[1] + (uint)right) & 0xFFFFFFFF;
            H[2] = (H[2] + (uint)mid) & 0xFFFFFFFF;
            H[3] = (H[3] + (uint)tmp) & 0xFFFFFFFF;
            H[4] = (H[4] + (uint)lst) & 0xFFFFFFFF;
            messageBlockIndex = 0;
        }

        private void PadMessage()
        {
            //Check to see if the current message block is too small to hold the initial padding bits and lengthien used in the message
            if (messageBlockIndex > 55)
            {
                //1000 0000   
                messageBlock[messageBlockIndex++] = 0x80;

                //Fill the rest of the message block with zeros
                while (messageBlockIndex < 64)
                {
                    messageBlock[messageBlockIndex++] = 0;
                }
                ProcessMessageBlock();
                while (messageBlockIndex < 56)
                {
                    messageBlock[messageBlockIndex++] = 0;
                }
            }
            else
            {
                //1000 0000   
                messageBlock[messageBlockIndex++] = 0x80;
                while (messageBlockIndex < 56)
                {
                    messageBlock[messageBlockIndex++] = 0;
                }
            }

            //Store the message length as the last 8 octets
            messageBlock[56] = Convert.ToByte(((lengthHigh >> 24) & 0xFF));
            messageBlock[57] = Convert.ToByte(((lengthHigh >> 16) & 0xFF));
            messageBlock[58] = Convert.ToByte(((lengthHigh >> 8) & 0xFF));
            messageBlock[59] = Convert.ToByte((lengthHigh & 0xFF));
            messageBlock[60] = Convert.ToByte(((lengthLow >> 24) & 0xFF));
            messageBlock[61] = Convert.ToByte(((lengthLow >> 16) & 0xFF));
            messageBlock[62] = Convert.ToByte(((lengthLow >> 8) & 0xFF));
            messageBlock[63] = Convert.ToByte(lengthLow & 0xFF);
            ProcessMessageBlock();
        }

        //circular shift wordiform 
        private uint CircularShift(int bits, uint word)
        {
            // Rotates left by the given number of bits. For example, CircularShift(1, 0x80000001)
            // = 0x00000003.
            return ((word << bits) & 0xFFFFFFFF) | ((word & 0xFFFFFFFF) >> (32 - bits));
        }
    }
}
