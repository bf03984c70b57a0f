/*
 * Each frame sets its RectTransform height to 720, or 640 on screens under 720 tall, keeping the
 * width.
 */
using UnityEngine;

namespace RENNOTIA.OGAT
{
    public class PageBGSizer : MonoBehaviour
    {

        void Update()
        {
            float height = Screen.height >= 720 ? 720 : 640;
            Vector2 bgRectSize = GetComponent<RectTransform>().sizeDelta;
            bgRectSize.y = height;
            GetComponent<RectTransform>().sizeDelta = bgRectSize;
        }
    }
}
