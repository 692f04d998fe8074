/*
 * Notifications: each message is written to the log and shown, rich text kept, on a text in front
 * of the main camera that is taken away after a few seconds. Also holds the font that the
 * plug-in's texts use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrotro.Libraries
{
    public class NotificationLib
    {
        public static Font verdanaBold = Font.CreateDynamicFontFromOSFont("Verdana Bold", 16);

        public static void SendNotification(string message)
        {
            Debug.Log(message);

            Camera mainCamera = Camera.main;
            if (mainCamera == null)
                return;

            // A world-space canvas on the camera, as HUD builds its panel, but centred and 0.15 up.
            GameObject canvasObj = new GameObject("Notification_Canvas");
            canvasObj.transform.SetParent(mainCamera.transform, false);
            canvasObj.transform.localPosition = new Vector3(0f, 0.15f, 0.7f);
            canvasObj.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f);
            Canvas canvas = canvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.worldCamera = mainCamera;
            canvasObj.AddComponent<CanvasScaler>().dynamicPixelsPerUnit = 100f;

            GameObject textObj = new GameObject("Notification_Text");
            textObj.transform.SetParent(canvasObj.transform, false);
            Text text = textObj.AddComponent<Text>();
            text.font = verdanaBold;
            text.fontSize = 16;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = Color.white;
            text.text = message;
            text.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 60);

            UnityEngine.Object.Destroy(canvasObj, 3f);
        }
    }
}
