/*
 * Builds the grid of slot-box widgets and, when feature sequence 1 arrives, animates a newly won
 * box into its slot. OnEnable starts InitBoxes, which waits for the session, the profile, the
 * content, the server time and the controller, then rebuilds the grid and sets initialized.
 * StartFeature starts InitAnimation, which waits for that flag and tries AddNewBox. EndAnimation
 * then reports the end of sequence 1 after the animation's length or a short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;
using UnityEngine;

public class SlotBoxesPrefab : MonoBehaviour
{
    public UIGrid           grid_boxes;
    public GameObject       slot_box_prefab;
    public CollectableItem  collectable_item;

    private bool            initialized;

    private void OnEnable()
    {
        // Reset on every enable so any animation waits for the fresh rebuild.
        initialized = false;
        Messenger<int>.AddListener(
            MessengerEventsEnum.FEATURE_SEQUENCE, StartFeature);
        StartCoroutine(InitBoxes());
    }

    private void OnDisable()
    {
        Messenger<int>.RemoveListener(
            MessengerEventsEnum.FEATURE_SEQUENCE, StartFeature);
        // Stops pending waits so nothing builds or animates while the object is disabled.
        StopAllCoroutines();
    }

    private IEnumerator InitBoxes()
    {
        while (!Lanes.ClientSession.IsConnected || 
               PlayerProfile.Instance.data == null ||
               !Lanes.Content.Downloaded)
        {
            yield return null;
        }
        while (!CurrentServerTime.serverTimeLoaded)
        {
            yield return null;
        }
        while (!SlotBoxesController.Instance.Initialized)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();
        PrepareBoxes();
        initialized = true;
    }

    private void PrepareBoxes()
    {
        // One widget per box, in list order, so a slot index also indexes the grid's children.
        NGUITools.DestroyChildren(grid_boxes.transform);
        foreach (ServiceMessages.SlotBox box in SlotBoxesController.Instance.GetLocalSlotBoxes())
        {
            GameObject new_box = NGUITools.AddChild(grid_boxes.gameObject, slot_box_prefab);
            new_box.GetComponent<SlotBox>().Init(box);
        }
        grid_boxes.repositionNow = true;
    }

    /// <summary>
    /// Returns false at the first failed check and true once the fly-in has been started.
    /// </summary>
    private bool AddNewBox()
    {
        if (!SlotBoxesController.Instance.add_box) return false;
        if (!SlotBoxesController.Instance.AnyBoxFree()) return false;

        int nextFreeSlot = SlotBoxesController.Instance.BoxFreeSlot();
        // -1 means no slot is free.
        if (nextFreeSlot == -1) return false;

        ServiceMessages.SlotBox new_box = SlotBoxesController.Instance.AddBox();
        if (new_box == null) return false;

        string box_image = Model.SlotBoxes.GetBoxImage(
            new_box.id.ToString(), Lanes.Content.Parser);
        List<Transform> child_list = grid_boxes.GetChildList();
        // The free slot must map to an existing widget in the grid.
        if (nextFreeSlot >= child_list.Count) return false;

        if (SlotBoxesController.Instance.isCampaign)
        {
            // In campaign mode the image and target widget are broadcast for another handler to
            // animate.
            Messenger<string, GameObject>.Broadcast(
                MessengerEventsEnum.CAMPAIGN_VICTORY_BOX, box_image, 
                child_list[nextFreeSlot].gameObject);
        }
        else
        {
            collectable_item.init(
                GetWorldPosition.Objects.Custom, CollectableItem.Type.Box, 
                box_image, string.Empty);
            collectable_item.SetDestination(child_list[nextFreeSlot].gameObject);
            // The collectable carries the refresh message, so the slots update when it arrives.
            collectable_item.SetCustomMsg(MessengerEventsEnum.SLOT_BOXES_REFRESH);
            collectable_item.gameObject.SetActive(true);
        }

        return true;
    }

    void StartFeature(int feature)
    {
        // Only feature 1 belongs to this component.
        if (feature != 1) return;

        StartCoroutine(InitAnimation());
    }

    private IEnumerator InitAnimation()
    {
        while (!initialized)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        bool new_box = AddNewBox();
        // When no box was added, a 0.01 second delay still lets the end signal fire; otherwise it
        // waits for the collectable's longest tween.
        StartCoroutine(EndAnimation(!new_box ? 
            0.01f : PlayTweens.getLongestDuration(collectable_item.gameObject)));
    }

    private IEnumerator EndAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);
        Messenger<int>.Broadcast(
            MessengerEventsEnum.END_FEATURE_SEQUENCE, 1);
    }
}
