/*
 * A Unity component that holds one surface's contact settings: a set of flags choosing which
 * contact features apply, and the numeric values those features use. Start logs the flags once as
 * hexadecimal, and Update does nothing.
 */
using System;
using UnityEngine;
namespace TF
{
    public class TFSurfaceParameters : MonoBehaviour
    {
        /// <summary>
        /// Each member is a separate bit, so any mix of modes can be combined with | and stored in
        /// one value.
        /// </summary>
        [Flags]
        public enum Mode
        {
            AxisDependant = 0x0001,
            FDir1 = 0x0002,

            Bounce = 0x0004,
            SoftERP = 0x0008,
            SoftCFM = 0x0010,
            Motion1 = 0x0020,
            Motion2 = 0x0040,
            MotionN = 0x0080,
            Slip1 = 0X0100,
            Slip2 = 0X0200,
            Rolling = 0x0400,
            Approx1_1 = 0x0800,	// pyramid friction
            Approx1_2 = 0x1000,
            Approx1_N = 0x2000
        };
        /// <summary>
        /// The default Bounce | SoftCFM is 0x0014, so Start logs "00000014" unless the inspector
        /// changes it.
        /// </summary>
        [EnumFlagsField()]
        public Mode mode = Mode.Bounce | Mode.SoftCFM;

        public float mu;
        public float mu2;
        public float bounce = 0.1f;
        public float bounce_vel = 0.1f;
        public float soft_erp;
        public float soft_cfm = 0.01f;
        public float motion1; //friction -> motion
        public float motion2;
        public float motionN;
        public float slip1;
        public float slip2;
        public float rho;
        public float rho2;
        public float rhoN;
        public float min_depth = 0;
        void Start()
        {
            Debug.Log("TFSurfaceParameters Start, Mode " + ((int)mode).ToString("X8"));
        }

        void Update()
        {

        }
    }


}
