/*
 * Holds a fingerprint template byte buffer with its length and score.
 */
using System;

namespace ZKFinger.Entity
{
    class FingerTemplate
    {
        public Byte[] Template { set; get; }
        public int TempLen { set; get; }
        public int Score { set; get; }
    }
}
