/*
 * Shows a brief floating label over an object. A localized text is attached as a child, rises at a
 * fixed speed in the parent's local space and destroys itself after 1.5 seconds. A null parent
 * shows nothing.
 */
using UnityEngine;
using Zenmetor.Localization;

public static class GhostMessageManager
{
    private const float LIFETIME = 1.5f;
    private const float RISE_SPEED = 20f;

    private class GhostMessage : MonoBehaviour
    {
        private float _timeLeft = LIFETIME;

        private void Update()
        {
            _timeLeft -= Time.deltaTime;
            // Rises 20 units per second, about 30 units over its lifetime.
            transform.localPosition += Vector3.up * RISE_SPEED * Time.deltaTime;
            if (_timeLeft <= 0f)
            {
                Object.Destroy(gameObject);
            }
        }
    }

    public static void AddGhostMessage(GameObject parent, string textId)
    {
        if (parent == null)
        {
            return;
        }
        GameObject message = new GameObject("GhostMessage");
        message.transform.parent = parent.transform;
        message.transform.localPosition = Vector3.zero;
        // Copies the parent's layer so the label shares the parent's rendering layer.
        message.layer = parent.layer;
        SpriteText text = message.AddComponent<SpriteText>();
        text.Text = Strings.GetString(textId);
        message.AddComponent<GhostMessage>();
    }
}
