/*
 * Moves the game camera along the track. It follows a chosen cyclist, or a minimap target, and
 * takes its height from a road-height delegate, clamped between the track bounds. Each Update
 * first counts down an input block timer and reads the first touch. That touch either picks a
 * minimap target, drags the view, swipes to another group, or pans onto the nearest cyclist. Only
 * then does Update ease the camera toward its target. Two offsets, touchOffset and panOffset, are
 * added in the Position setter and subtracted in UpdatePosition, so the easing works on the base
 * position only. The zoom methods keep all three cameras at one orthographic size.
 */
using System;
using UnityEngine;
using DG.Tweening;

//=========================================================================
// CLASS: InGameCamera
// 
// Represents in-game camera
//=========================================================================
public class InGameCamera
{
    //**
    // DELEGATES
    //**
    public delegate float GetRoadHeightDelegate(float posX);

    //**
    // PRIVATE FIELDS
    //**
    public float TargetPosition = -1;

    /// <summary>
    /// Lower x clamp for the camera.
    /// </summary>
    private float trackBeginPosition;
    /// <summary>
    /// Upper x clamp, pushed a quarter of the camera view past the given end.
    /// </summary>
    private float trackEndPosition;
    /// <summary>
    /// Returns the camera y for an x.
    /// </summary>
    GetRoadHeightDelegate GetRoadHeight;


    /// <summary>
    /// Nothing here sets it back to false, so after Stop the camera neither moves nor reads input.
    /// </summary>
    bool stopped = false;


    //**
    // PUBLIC FIELDS
    //**
    public Camera CameraReference;
    /// <summary>
    /// Kept at the same orthographic size as CameraReference by both zoom methods.
    /// </summary>
    public Camera CyclistsCameraReference;
    public Camera ForegroundsCameraReference;

    /// <summary>
    /// The transform moved by the Position setter.
    /// </summary>
    private Transform transformCache;
    /// <summary>
    /// Last position applied, with offsets and clamping included.
    /// </summary>
    private Vector2 positionCache;


    private Cyclist _cameraFollowedCyclist;

    /// <summary>
    /// Unity measures touch y from the bottom, so touches in the lowest 17% of the screen height go
    /// to the minimap.
    /// </summary>
    private float minimapScreenPositionY;
    /// <summary>
    /// Set when a touch begins and cleared when it ends or is cancelled, so a drag started on the
    /// minimap stays there.
    /// </summary>
    private bool isTouchingMinimap;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="camera">Reference to the camera component</param>
    /// <param name="cameraTransform">Reference to camera transform component</param>
    /// <param name="_trackBeginPosition">Position on the X pos where the camera should start following the background</param>
    /// <param name="_trackEndPosition">Position on the X pos where the camera should stop following the background</param>
    public InGameCamera(Camera camera, Camera cyclistsCamera, Camera foregroundsCamera, Transform cameraTransform, float _trackBeginPosition, float _trackEndPosition, GetRoadHeightDelegate _GetRoadHeight)
    {
        CameraReference = camera;
        CyclistsCameraReference = cyclistsCamera;
        ForegroundsCameraReference = foregroundsCamera;
        transformCache = cameraTransform;
        trackBeginPosition = _trackBeginPosition;
        trackEndPosition = _trackEndPosition + MapHelpers.GetCameraViewInSceneValue() / 4;
        GetRoadHeight = _GetRoadHeight;

        minimapScreenPositionY = Screen.height * 0.17f;
    }

    /// <summary>
    /// Position of the camera
    /// </summary>
    public Vector2 Position
    {
        get
        {
            return positionCache;
        }

        set
        {
            // Clamped before and after adding the offsets, so the result never leaves the track.
            // With bounds 0 to 100, a value of 105 and offsets of 3: 105 becomes 100, then 103,
            // then 100.
            float posX = value.x;
            posX = ApplyPositionThresholds(posX);
            posX = posX + touchOffset + panOffset;
            posX = ApplyPositionThresholds(posX);
            float roadHeight = GetRoadHeight(posX);
            transformCache.localPosition = new Vector3(posX, roadHeight, transformCache.localPosition.z);
            positionCache = new Vector2(posX, roadHeight);
        }
    }

    public Cyclist CameraFollowedCyclist
    {
        get
        {
            return _cameraFollowedCyclist;
        }
        set
        {
            // Shows the indicator and keeps the current offsets.
            SetCameraFollowedCyclist(value, true);
        }
    }

    public void SetCameraFollowedCyclist(Cyclist c, bool ShowIndicator, bool resetOffsets = false)
    {
        if (resetOffsets)
            ResetOffsets();

        // The old indicator goes off before the new one turns on, so reselecting the same cyclist
        // leaves it visible.
        if (_cameraFollowedCyclist != null)
            _cameraFollowedCyclist.SetIndicatorActive(false);

        if (c != null && ShowIndicator)
            c.SetIndicatorActive(true);

        _cameraFollowedCyclist = c;

        // Blocks swipes and pans for 0.2 s so the touch that caused the switch does not act again.
        swipeAndPanBlockedTimer = 0.2f;
    }

    float swipeAndPanBlockedTimer = 0;
    public void ResetOffsets()
    {
        panOffset = 0;
        touchOffset = 0;
        swipeAndPanBlockedTimer = 0.2f;
    }

    public void Update()
    {
        if (!stopped)
        {
            // Unscaled time keeps the countdown and the easing independent of the game's time
            // scale.
            swipeAndPanBlockedTimer -= Time.unscaledDeltaTime;
            // Input runs first because it resets TargetPosition and may set a minimap target,
            // which UpdatePosition then uses.
            UpdateSwipingAndPanning();
            UpdatePosition();
        }
    }

    public void Stop()
    {
        this.stopped = true;
    }

    private void UpdatePosition()
    {
        if (CameraFollowedCyclist != null && CameraFollowedCyclist.gameObject.activeSelf)
        {
            // A minimap target set this frame wins over the followed cyclist.
            float follow = TargetPosition >= 0 ? TargetPosition : CameraFollowedCyclist.Position.x;

            // Step is the larger of a constant speed and a tenth of the remaining gap, so far
            // targets close fast and near ones at a steady pace. For example, a base of 50 and a
            // target of 80 give a step of 3 when the constant term is smaller.
            float distance = Mathf.Max(Globals.CAMERA_SPEED * Time.unscaledDeltaTime, Mathf.Abs(positionCache.x - (follow - touchOffset - panOffset)) / 10);
            float newPos = (positionCache.x - touchOffset - panOffset) < follow ? positionCache.x - touchOffset - panOffset + distance : positionCache.x - touchOffset - panOffset - distance;
            // Snaps to the target when within one step, instead of overshooting it.
            if (Mathf.Abs(positionCache.x - touchOffset - panOffset - follow) < Mathf.Abs(distance))
            {
                newPos = follow;
            }

            // The y here is ignored; the setter takes the height from the road.
            Position = new Vector2(newPos, 0);


        }
    }

    float touchOffset;
    float panOffset;
    /// <summary>
    /// Static values are computed once from the screen width when the class first loads: an eighth
    /// of the width.
    /// </summary>
    static float minSwipeDist = Screen.width / 8f;
    static float minPanDist = Screen.width / 8f;
    static float maxSwipeTime = 0.2f;
    float touchStartTime;

    Vector2 touchStartPos;
    bool touchCouldBeSwipe;
    TouchPhase touchPhase;
    void UpdateSwipingAndPanning()
    {
        GameplayController gc = GameplayController.Instance;
        // Cleared every frame, so a minimap target lasts only while a minimap touch continues.
        TargetPosition = -1;

        if ((!gc.Finished &&
            swipeAndPanBlockedTimer <= 0f) && !GameplayController.Instance.IsPaused() && (!gc.IsTimeTrial || gc.IsTeamTimeTrial) && !gc.IsTutorial)
        {

            // A touch stays a swipe candidate for only 0.2 s after it begins.
            touchCouldBeSwipe = touchCouldBeSwipe && Time.realtimeSinceStartup - touchStartTime < maxSwipeTime;
            bool simulateTouchWithMouse = false;
            if (Input.touchCount > 0 || simulateTouchWithMouse)
            {
                Vector2 touchPos = Vector2.zero;
                if (simulateTouchWithMouse)
                {
                    touchPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    touchPhase = Input.GetMouseButton(0) && touchPhase == TouchPhase.Ended ? TouchPhase.Began : (Input.GetMouseButton(0) ? TouchPhase.Moved : TouchPhase.Ended);
                }
                else
                {
                    // Only the first touch is read.
                    Touch touch = Input.touches[0];
                    touchPos = touch.position;
                    touchPhase = touch.phase;
                }


                if (isTouchingMinimap)
                    touchCouldBeSwipe = false;

                switch (touchPhase)
                {
                    case TouchPhase.Began:
                        isTouchingMinimap = touchPos.y < minimapScreenPositionY;
                        if (isTouchingMinimap)
                        {

                            if (!simulateTouchWithMouse)
                            {
                                HandleMinimapTouch(touchPos);
                            }

                        }
                        else
                        {
                            touchCouldBeSwipe = true;
                            touchStartPos = touchPos;
                            touchStartTime = Time.realtimeSinceStartup;
                        }
                        break;
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        if (isTouchingMinimap)
                        {

                            HandleMinimapTouch(touchPos);

                        }
                        else
                        {
                            // Drag distance in scene units, times five; moving the finger left
                            // gives a positive offset.
                            touchOffset = MapHelpers.PixelValueToSceneValue(touchStartPos.x - touchPos.x) * 5;
                            // Applied at once, relative to the followed cyclist.
                            Position = new Vector2(CameraFollowedCyclist.Position.x, Position.y);
                        }
                        break;
                    case TouchPhase.Canceled:
                        if (!isTouchingMinimap)
                        {
                            touchCouldBeSwipe = false;
                            touchOffset = 0;
                            Position = new Vector2(CameraFollowedCyclist.Position.x, Position.y);
                        }
                        isTouchingMinimap = false;
                        break;
                    case TouchPhase.Ended:
                        if (!isTouchingMinimap)
                        {
                            // A quick drag past an eighth of the screen switches group: a negative
                            // offset (finger moved right) goes to the group at the next index, a
                            // positive one to the previous index.
                            if (touchCouldBeSwipe && Mathf.Abs(touchOffset) > MapHelpers.PixelValueToSceneValue(minSwipeDist))
                            {
                                if (touchOffset < 0) SwichToNextGroup(false);
                                else SwichToNextGroup(true);
                                ResetOffsets();
                            }
                            else if (Mathf.Abs(touchOffset) > MapHelpers.PixelValueToSceneValue(minPanDist))
                            {
                                // A slow long drag follows the cyclist nearest the current view.
                                // panOffset keeps the camera where it is. An offset of more than
                                // five road elements is dropped.
                                Cyclist closestCyclist = PhysicsHelpers.FindClosestCyclist(gc.Cyclists, Position.x);
                                touchOffset = 0;
                                if (closestCyclist != null)
                                {
                                    SetCameraFollowedCyclist(closestCyclist, false);
                                    panOffset = Position.x - closestCyclist.Position.x;
                                    if (Mathf.Abs(panOffset) > GameplayController.Instance.Map.RoadElementWidthInSceneValues * 5)
                                        panOffset = 0;
                                }
                            }
                            else
                            {
                                // A short drag is kept by folding it into the pan offset.
                                panOffset = touchOffset + panOffset;
                                touchOffset = 0;
                            }

                            touchCouldBeSwipe = false;
                            // A shorter 0.1 s block after each release.
                            swipeAndPanBlockedTimer = 0.1f;

                        }

                        isTouchingMinimap = false;
                        break;
                }


            }
        }
    }

    private void HandleMinimapTouch(Vector2 touchPosition)
    {
        Vector2 bottomUIMinimapPositions = GameplayUI.Instance.BottomUI.MiniMap.GetMinimapBounds();

        float minimapMinXPosition = Screen.width * bottomUIMinimapPositions.x;
        float minimapMaxXPosition = Screen.width * bottomUIMinimapPositions.y;
        // The bounds are fractions of screen width. The touch is mapped to 0..1, clamped, then to
        // a tile. For example, bounds 0.2 to 0.8 on a 1000-pixel screen with a touch at 500 give
        // 0.5, which is tile 60 of 120.
        float positionInMinimap = (touchPosition.x - minimapMinXPosition) / (minimapMaxXPosition - minimapMinXPosition);
        positionInMinimap = (positionInMinimap < 0) ? 0 : ((positionInMinimap > 1) ? 1 : positionInMinimap);
        int target = (int)(GameplayController.Instance.Map.LengthInTiles * positionInMinimap);
        TargetPosition = GameplayController.Instance.Map.GetTileDistance(target);



    }

    private void SwichToNextGroup(bool next = true)
    {
        if (CameraFollowedCyclist != null)
        {
            // The group list index of the followed cyclist; the new cyclist is index 0 of the
            // chosen group, which is its front one after GroupManager's sort.
            int currentGroupIndex = GameplayController.Instance.Groups.IndexOf(CameraFollowedCyclist.Group);
            if (currentGroupIndex >= 0)
            {
                if (!next)
                {
                    if (GameplayController.Instance.Groups.Count > currentGroupIndex + 1)
                        SetCameraFollowedCyclist(GameplayController.Instance.Groups[currentGroupIndex + 1].Cyclists[0], false); // Choose next group, and the furthest cyclist in that group
                }
                else
                {
                    if (currentGroupIndex - 1 >= 0)
                        SetCameraFollowedCyclist(GameplayController.Instance.Groups[currentGroupIndex - 1].Cyclists[0], false); // Choose last group, and the furthest cyclist in that group
                }
            }
            else
            {
                // IndexOf returns -1 when the followed cyclist's group is no longer in the list.
                Helpers.AssertError(false, "CAMERA - swipe error - current group does not exist?! Current group number: " + currentGroupIndex);
            }
        }

    }

    //**
    // PRIVATE METHODS
    //**

    /// <summary>
    /// Points moved out of tresholds will be modified
    /// </summary>
    float ApplyPositionThresholds(float posX)
    {
        // The end is applied first, so if the begin is past the end, the begin wins.
        posX = posX > trackEndPosition ? trackEndPosition : posX;
        posX = posX < trackBeginPosition ? trackBeginPosition : posX;
        return posX;
    }

    public void SetDefaultCameraZoom()
    {
        // Maps with a positive DescreasedCameraZoom use a size of 7; others use the global scene
        // size.
        CameraReference.orthographicSize = GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0 ? 7f : Globals.SCENE_ORTHOGRAPHIC_SIZE;
        CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
        ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;
    }

    public void SetResultScreenZoom()
    {
        if (GameplayController.Instance != null && GameplayController.Instance.Map != null)
        {
            // Closer sizes for the results screen; nothing changes when no gameplay controller or
            // map is present.
            CameraReference.orthographicSize = GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0 ? 5.0f : 6.0f;
            CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
            ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;
        }
    }
}
