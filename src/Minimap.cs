/*
 * Places UI markers for the robot, charging stations and dirt spots over a minimap image. Start
 * creates one marker per object found in the scene. Update then moves them every updateInterval
 * seconds by mapping world X/Z through the minimap camera's orthographic bounds into mapArea's
 * rect. Only the robot marker rotates. A dirt marker is removed when OnCleaned fires for its spot,
 * or when a refresh finds the spot clean, inactive or destroyed. Markers are created only once, so
 * objects spawned later get none.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Миникарта (2D mode):
///   - Маркеры станций и пятен не крутятся, крутится только маркер робота.
/// </summary>
public class Minimap : MonoBehaviour
{
    [Header("Камера и отображение")]
    [Tooltip("Минимап-камера (та, что рендерит сцену сверху).")]
    public MinimapCamera minimapCamera;

    [Tooltip("RectTransform, в котором рисуем (совпадает с областью RawImage).")]
    public RectTransform mapArea;

    [Tooltip("Контейнер для маркеров внутри mapArea (по центру, того же размера).")]
    public RectTransform markerContainer;

    [Header("Что показывать")]
    public bool showDirt     = true;
    public bool showStations = true;
    public bool showRobot    = true;

    [Header("Префабы маркеров")]
    public GameObject dirtMarkerPrefab;
    public GameObject stationMarkerPrefab;
    public GameObject robotMarkerPrefab;

    [Header("Обновление")]
    [Tooltip("Как часто пересчитывать позиции (сек). 0.05 = 20 раз/с, глазом не заметно.")]
    [Min(0.01f)] public float updateInterval = 0.05f;

    // ------------------------------------------------------------ Внутреннее
    private readonly List<(GameObject marker, DirtSpot spot)> _dirtMarkers =
        new List<(GameObject, DirtSpot)>();

    /// <summary>
    /// Each marker is paired with the scene object it follows; the dirt list shrinks as spots are
    /// cleaned, while the station list stays fixed.
    /// </summary>
    private readonly List<(GameObject marker, ChargingStation station)> _stationMarkers =
        new List<(GameObject, ChargingStation)>();

    private GameObject _robotMarker;
    private RectTransform _robotMarkerRect;
    private RobotController _robot;

    /// <summary>
    /// Adds up scaled deltaTime, so markers stop moving while timeScale is 0.
    /// </summary>
    private float _timer;
    /// <summary>
    /// Keeps Update from running before Start has created the markers.
    /// </summary>
    private bool  _ready;

    // ------------------------------------------------------------ Старт
    private void Start()
    {
        // Without assignments, the map area is this object's own rect and markers go directly into
        // it.
        if (mapArea == null) mapArea = GetComponent<RectTransform>();
        if (markerContainer == null) markerContainer = mapArea;

        BuildMarkers();
        _ready = true;
        // Subscribed once in Start, so after a disable and re-enable only the periodic check in
        // UpdatePositions removes cleaned markers.
        DirtSpot.OnCleaned += HandleDirtCleaned;
    }

    private void OnDisable()
    {
        DirtSpot.OnCleaned -= HandleDirtCleaned;
    }

    private void BuildMarkers()
    {
        _robot = FindFirstObjectByType<RobotController>();

        if (showRobot && _robot != null && robotMarkerPrefab != null)
        {
            _robotMarker = Instantiate(robotMarkerPrefab, markerContainer);
            _robotMarkerRect = _robotMarker.GetComponent<RectTransform>();
            // Centred anchors and pivot measure anchoredPosition from the container's centre,
            // matching WorldToMap's rect coordinates when the container is centred and the same
            // size as mapArea.
            _robotMarkerRect.anchorMin = new Vector2(0.5f, 0.5f);
            _robotMarkerRect.anchorMax = new Vector2(0.5f, 0.5f);
            _robotMarkerRect.pivot     = new Vector2(0.5f, 0.5f);
        }

        if (showStations && stationMarkerPrefab != null)
        {
            var stations = FindObjectsByType<ChargingStation>(FindObjectsSortMode.None);
            foreach (var s in stations)
            {
                var go = Instantiate(stationMarkerPrefab, markerContainer);
                var rt = go.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot     = new Vector2(0.5f, 0.5f);
                _stationMarkers.Add((go, s));
            }
        }

        if (showDirt && dirtMarkerPrefab != null)
        {
            // By default this search skips inactive objects, so disabled spots get no marker.
            var spots = FindObjectsByType<DirtSpot>(FindObjectsSortMode.None);
            foreach (var sp in spots)
            {
                var go = Instantiate(dirtMarkerPrefab, markerContainer);
                var rt = go.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot     = new Vector2(0.5f, 0.5f);
                _dirtMarkers.Add((go, sp));
            }
        }
    }

    // ------------------------------------------------------------ Апдейт
    private void Update()
    {
        if (!_ready) return;

        _timer += Time.deltaTime;
        // At 0.05 s this refreshes about 20 times per second.
        if (_timer < updateInterval) return;
        // Resetting to zero drops any leftover time instead of carrying it to the next interval.
        _timer = 0f;

        UpdatePositions();
    }

    private void UpdatePositions()
    {
        // --- Робот
        if (_robotMarker != null && _robot != null)
        {
            _robotMarkerRect.anchoredPosition = WorldToMap(_robot.transform.position);
            if (showRobot)
            {
                // Yaw is negated because UI Z rotation turns counter-clockwise while yaw seen from
                // above turns clockwise: yaw 90 (facing +X) gives −90, pointing right.
                _robotMarkerRect.localRotation =
                    Quaternion.Euler(0, 0, -_robot.transform.eulerAngles.y);
            }
        }

        // --- Станции (НЕ крутим)
        foreach (var (marker, s) in _stationMarkers)
        {
            if (marker == null || s == null) continue;
            var rt = marker.GetComponent<RectTransform>();
            rt.anchoredPosition = WorldToMap(s.transform.position);
        }

        // --- Грязь (НЕ крутим, удаляем чистые)
        for (int i = _dirtMarkers.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards so RemoveAt does not shift entries that have not been
            // visited yet.
            var (marker, spot) = _dirtMarkers[i];
            if (marker == null || spot == null || spot.IsClean || !spot.gameObject.activeInHierarchy)
            {
                if (marker != null) Destroy(marker);
                _dirtMarkers.RemoveAt(i);
                continue;
            }

            var rt = marker.GetComponent<RectTransform>();
            rt.anchoredPosition = WorldToMap(spot.transform.position);
        }
    }

    private Vector2 WorldToMap(Vector3 world)
    {
        // Falls back to the main camera when no minimap camera is assigned.
        var cam = minimapCamera != null ? minimapCamera.GetComponent<Camera>() : Camera.main;

        Vector3 center = cam.transform.position;
        // Reads the MinimapCamera field, which that class copies into the camera each LateUpdate.
        float halfH = minimapCamera != null ? minimapCamera.orthoSize : cam.orthographicSize;
        // Example: half-height 10 at aspect 1.5 gives half-width 15.
        float halfW = halfH * Mathf.Max(cam.aspect, 0.01f);

        // InverseLerp clamps, so objects outside the view stay on the map edge. Example: centre x
        // 0, half-width 15, world x 7.5 gives u = 0.75, which maps to 50 on a rect spanning
        // −100..100.
        float u = Mathf.InverseLerp(center.x - halfW, center.x + halfW, world.x);
        // World Z becomes map Y because the camera looks straight down with +Z toward the top of
        // the image.
        float v = Mathf.InverseLerp(center.z - halfH, center.z + halfH, world.z);

        Rect rect = mapArea.rect;
        return new Vector2(
            Mathf.Lerp(rect.xMin, rect.xMax, u),
            Mathf.Lerp(rect.yMin, rect.yMax, v)
        );
    }

    private void HandleDirtCleaned(DirtSpot spot)
    {
        // Removes the first marker for the cleaned spot and stops searching.
        for (int i = _dirtMarkers.Count - 1; i >= 0; i--)
        {
            if (_dirtMarkers[i].spot == spot)
            {
                if (_dirtMarkers[i].marker != null) Destroy(_dirtMarkers[i].marker);
                _dirtMarkers.RemoveAt(i);
                return;
            }
        }
    }
}
