/*
 * Holds one delayed event record and writes it to or reads it from a stream as a flat run of ints
 * and one string. Serialize and Deserialize must keep the same field order, because the stream
 * carries no field tags.
 */
namespace game {
    public class DelayEvent {
        public int delayId_;
        public int line_;
        public int wait_;
        public int hour_;
        public int rideChara_;
        public string args_;
        public int[] argi_;
        /// <summary>
        /// Unset id, hour and ride character are marked with -1; argi_ stays null.
        /// </summary>
        public DelayEvent() {
            delayId_ = -1;
            line_ = 0;
            wait_ = 0;
            hour_ = -1;
            rideChara_ = -1;
            args_ = string.Empty;
        }
        public DelayEvent(int delayId, int line, int wait, int hour, int rideChara, string args, int[] argi) {
            delayId_ = delayId;
            line_ = line;
            wait_ = wait;
            hour_ = hour;
            rideChara_ = rideChara;
            args_ = args;
            // The event gets its own new array rather than keeping the caller's array, and a null
            // argi stays null.
            argi_ = null;
            if (argi != null) {
                argi_ = new int[argi.Length];
                java.lang.JSystem.Arraycopy(argi, 0, argi_, 0, argi_.Length);
            }
        }
        public void Serialize(java.io.OutputStream os) {
            bririlin.unity.util.StreamUtil.WriteInt(os, delayId_);
            bririlin.unity.util.StreamUtil.WriteInt(os, line_);
            bririlin.unity.util.StreamUtil.WriteInt(os, wait_);
            bririlin.unity.util.StreamUtil.WriteInt(os, hour_);
            bririlin.unity.util.StreamUtil.WriteInt(os, rideChara_);
            // A null args_ is written as an empty string.
            bririlin.unity.util.StreamUtil.WriteString(os, args_ != null ? args_ : string.Empty);
            // A null argi_ is written as a count of 0, so it reads back as an empty array, not
            // null. For example, {5, 7} is written as 2, 5, 7.
            if (argi_ == null) {
                bririlin.unity.util.StreamUtil.WriteInt(os, 0);
            } else {
                bririlin.unity.util.StreamUtil.WriteInt(os, argi_.Length);
                for (int i = 0; i < argi_.Length; i++) {
                    bririlin.unity.util.StreamUtil.WriteInt(os, argi_[i]);
                }
            }
        }
        public void Deserialize(java.io.InputStream input) {
            delayId_ = bririlin.unity.util.StreamUtil.ReadInt(input);
            line_ = bririlin.unity.util.StreamUtil.ReadInt(input);
            wait_ = bririlin.unity.util.StreamUtil.ReadInt(input);
            hour_ = bririlin.unity.util.StreamUtil.ReadInt(input);
            rideChara_ = bririlin.unity.util.StreamUtil.ReadInt(input);
            args_ = bririlin.unity.util.StreamUtil.ReadString(input);
            // The length prefix sets the array size, and a count of 0 gives an empty array.
            argi_ = new int[bririlin.unity.util.StreamUtil.ReadInt(input)];
            for (int i = 0; i < argi_.Length; i++) {
                argi_[i] = bririlin.unity.util.StreamUtil.ReadInt(input);
            }
        }
    }
}
