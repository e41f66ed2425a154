using UnityEngine;

/// <summary>
/// Zooms the board camera. ZoomIn (broadcast to Camera.main when a tile is planted) sends the
/// camera toward that point at the zoomed size; ZoomOut sends it back to the whole board. While
/// enabled, Update eases the camera toward currentSize and the target point every frame, which is
/// why the camera is disabled whenever its size and position are set by hand (the tutorial's
/// fixed view).
/// </summary>
public class CameraScale : MonoBehaviour {

    public static CameraScale instance;

    // Whole board: the same view the tutorial sets by hand.
    public float normalSize = 9f;
    public Vector3 normalPosition = new Vector3(0f, 0f, -12.87f);
    // Size used around the last planted tile (the size the tutorial restores for its first move).
    public float zoomSize = 7.111111f;
    // Share of the remaining distance covered per second.
    public float speed = 8f;

    public float currentSize = 9f;

    Vector3 targetPosition;
    Camera cam;

    void Awake() {
        instance = this;
        cam = GetComponent<Camera>();
        targetPosition = normalPosition;
    }

    public void ZoomIn(Vector3 point) {
        currentSize = zoomSize;
        targetPosition = new Vector3(point.x, point.y, normalPosition.z);
    }

    public void ZoomOut() {
        currentSize = normalSize;
        targetPosition = normalPosition;
    }

    void Update() {
        float step = speed * Time.deltaTime;
        if (step > 1f) {
            step = 1f;
        }
        Vector3 pos = transform.position;
        float size = cam.orthographicSize + (currentSize - cam.orthographicSize) * step;
        pos = new Vector3(pos.x + (targetPosition.x - pos.x) * step,
                          pos.y + (targetPosition.y - pos.y) * step,
                          pos.z + (targetPosition.z - pos.z) * step);
        // Snaps once close, so the camera settles on the exact values.
        if (Close(size, currentSize) && Close(pos.x, targetPosition.x) && Close(pos.y, targetPosition.y) && Close(pos.z, targetPosition.z)) {
            size = currentSize;
            pos = targetPosition;
        }
        cam.orthographicSize = size;
        transform.position = pos;
    }

    static bool Close(float a, float b) {
        return a - b < 0.001f && b - a < 0.001f;
    }
}
