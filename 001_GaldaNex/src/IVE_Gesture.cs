/*
 * Reads keyboard and mouse each frame and turns them into carousel moves and pointer interaction
 * on a shared static IVE_Interaction. Key bindings live in Gesture and can be overridden from
 * engine settings once the engine has started. Update sends arrow presses to Action, which ignores
 * them while the carousel moves, a book on the chosen item is being dragged, or the mouse
 * interaction is busy. Holding the interaction key routes mouse position, button and scroll to the
 * interaction; otherwise a release is sent every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using InfiniteWheel;

public class IVE_Gesture : MonoBehaviour
{
    public static class Gesture
    {
        public static KeyCode MouseInteraction = KeyCode.Tab;

        public static KeyCode CarouselNext = KeyCode.LeftArrow;
        /// <summary>
        /// Update maps CarouselPrevious to CarouselRight and CarouselNext to CarouselLeft.
        /// </summary>
        public static KeyCode CarouselPrevious = KeyCode.RightArrow;

        public static KeyCode ToolNext = KeyCode.UpArrow;
        public static KeyCode ToolPrevious = KeyCode.DownArrow;

        /// <summary>
        /// Each key keeps its current binding unless the setting lookup returns true.
        /// </summary>
        public static void SetKeyCode()
        {
            if (!Engine.HasStarted) return;

            KeyCode gestKey;

            gestKey = MouseInteraction;
            if (Engine.setting.getKeyCodeVal("MouseInteraction", ref gestKey)) MouseInteraction = gestKey;

            gestKey = CarouselNext;
            if (Engine.setting.getKeyCodeVal("CarouselNext", ref gestKey)) CarouselNext = gestKey;
            gestKey = CarouselPrevious;
            if (Engine.setting.getKeyCodeVal("CarouselPrevious", ref gestKey)) CarouselPrevious = gestKey;

            gestKey = ToolNext;
            if (Engine.setting.getKeyCodeVal("ToolNext", ref gestKey)) ToolNext = gestKey;
            gestKey = ToolPrevious;
            if (Engine.setting.getKeyCodeVal("ToolPrevious", ref gestKey)) ToolPrevious = gestKey;
        }
    }

    public int userId;
    public static IVE_Interaction mouse = new IVE_Interaction();
    public static IVE_InfiniteWheelScroll carousel = null;
    
    public string gestureType = "";

    public bool Clicked() { return mouse.click; }
    public void SetAction(Tool.Action action) { mouse.SetAction(action); }

    /// <summary>
    /// Slot 0 is carousel movement, 1 book dragging, 3 mouse interaction; slot 2 is never set here.
    /// </summary>
    protected bool[] IsBusyArray = new bool[4];
    protected bool IsBusy()
    {
        var busy = false;
        // Rebuilt on every call so flags from an earlier check never linger.
        IsBusyArray = new bool[4];

        if (carousel)
        {
            busy = busy || carousel.Moving(); IsBusyArray[0] = carousel.Moving();

            var item = carousel.GetChoosenObject();
            IVE_BookPro book = IVE_Main.BookUtils.GetBook(item);
            if(book != null)
            {
                busy = busy || book.Dragging(); IsBusyArray[1] = book.Dragging();
            }
        }

        IsBusyArray[3] = mouse.IsBusy(); busy = busy || mouse.IsBusy();

        return busy;
    }

    protected void Update()
    {
        if (!Engine.HasStarted || Engine.Failed) return;
        if (!Engine.keyboard.KeyboardEnabled) return;  // Freezes Controls on Tool Popup. Gestures remain accessible.

        if (Input.GetKeyDown(Gesture.CarouselPrevious)) { Action(GestureAction.CarouselRight); }
        if (Input.GetKeyDown(Gesture.CarouselNext)) { Action(GestureAction.CarouselLeft); }
        if (Input.GetKey(Gesture.MouseInteraction)) MouseInteraction();
        else mouse.Interaction(false); //Release
    }

    protected void Action(GestureAction action)
    {
        if (IsBusy()) return;

        switch (action)
        {
            case GestureAction.CarouselLeft: StartCoroutine(CarouselMove(left: true)); break;
            case GestureAction.CarouselRight: StartCoroutine(CarouselMove(left: false)); break;
            default: break;
        }
    }

    /// <summary>
    /// Refuses to move while collider evaluation is off, then waits for the motion to start and
    /// finish before restoring the flag as it was read.
    /// </summary>
    private IEnumerator CarouselMove(bool left)
    {
        if (!carousel) yield break;
        if (!carousel.wheelController.EvaluateCollider) yield break;

        bool started = false;
        if (left) started = carousel.MoveLeft(itensToMove: 1);
        else started = carousel.MoveRight(itensToMove: 1);
        if (!started) yield break;

        bool evaluate = carousel.wheelController.EvaluateCollider;

        // Both waits also end if the carousel is cleared meanwhile.
        yield return new WaitUntil(() => carousel is null || carousel.Moving());
        // Restores evaluation after physics stop
        yield return new WaitWhile(() => !(carousel is null) && carousel.Moving());
        if(!(carousel is null)) carousel.wheelController.EvaluateCollider = evaluate;
    }

    private void MouseInteraction()
    {
        bool busy = IsBusy();

        var any = false;
        // Only slots 0 to 2 count here, so busyness from the mouse alone is ignored below.
        for(var i = 0; i < 3; ++i)
        {
            if (IsBusyArray[i]) { any = true; break; }
        }

        // This is to prevent the user to enter the foregroup after finished a drag - drag now stops the forground - we need to allow spin
        if (busy && !any) busy = false;

        // Each scroll step changes the zoom by 10.
        mouse.zoom.Value += Input.mouseScrollDelta.y * 10;
        if (!busy)
        {
            // While fed is busy the button is reported as held, whatever the real button state.
            if(mouse.fed.IsBusy()) mouse.Interaction(true, Input.mousePosition);
            else mouse.Interaction(Input.GetMouseButton(0), Input.mousePosition);
        }
    }
}
