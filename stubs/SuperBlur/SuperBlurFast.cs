// Stand-in for the SuperBlur camera blur effect (SuperBlur), written for this project; not its code. It holds its settings; nothing is drawn.
using UnityEngine;

namespace SuperBlur
{
    public enum BlurKernelSize { Small, Medium, Big }

    public class SuperBlurFast : MonoBehaviour
    {
        public BlurKernelSize kernelSize;
        public float interpolation;
        public int downsample;
        public int iterations;
        public bool gammaCorrection;
    }
}
