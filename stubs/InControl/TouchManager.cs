// Stand-in for the InControl input library's touch controls, which this program never creates.
using UnityEngine;

namespace InControl
{
    public class TouchManager : MonoBehaviour
    {
        public static TouchManager Instance;
        public bool enableControlsOnTouch;
    }
}
