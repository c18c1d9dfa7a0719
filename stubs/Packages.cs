// Stand-ins for Cinemachine's virtual camera (the scene's camera takes the pose of the live one, the
// one with the highest priority, with no blend) and TextMeshPro's text. Not their makers' code.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority;

        void Update()
        {
            var live = Engine.All<CinemachineVirtualCamera>().OrderByDescending(c => c.Priority).First();
            if (live != this || Camera.main is not { } camera) return;
            camera.transform.position = transform.position;
            camera.transform.rotation = transform.rotation;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour { public string text; }
}
