// Stand-in for the game's own types that the plug-in patches and reads: the player's item manager
// with its bag hotbar, items, bags and the save loader. Their methods do the game's plain part,
// only what the patches hook around, and are kept from inlining so that Harmony reaches them.
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A bag the player can equip; its vanilla capacity is 3, 4 or 5 bag slots.</summary>
public class Bag
{
    public int slotCapacity;
}

public class ItemData
{
    public Sprite iconSprite;
}

public class BaseItem : MonoBehaviour
{
    public ItemData itemData;
}

public class PlayerSaveHelper : MonoBehaviour
{
    public ItemManager itemManager;
}

/// <summary>Loads the saved bag and its items onto the player.</summary>
public class TestSave : MonoBehaviour
{
    public GameObject player;
    public Bag savedBag;
    public List<GameObject> savedBagSlots = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadItemManager()
    {
        ItemManager itemManager = player.GetComponent<PlayerSaveHelper>().itemManager;
        itemManager.currentBag = savedBag;
        itemManager.bagSlots = new List<GameObject>();
        itemManager.bagSlots.AddRange(savedBagSlots);
    }
}

/// <summary>
/// The player's hotbar: slot 0 holds the base item, slot k the bag item bagSlots[k - 1], each bag
/// slot shown by the card bagSlotImages[k - 1].
/// </summary>
public class ItemManager : MonoBehaviour
{
    public List<GameObject> bagSlotImages = new List<GameObject>();
    public List<TextMeshProUGUI> bagSlotHotkeyTexts = new List<TextMeshProUGUI>();
    public List<GameObject> bagSlots = new List<GameObject>();
    public Bag currentBag;
    public int availableSlots = 1;
    public int currentSlotIndex;
    public GameObject baseSlotItem;
    public GameObject heldItem;
    public Sprite defaultSprite;
    public Image baseItemImage;
    public Image itemIndicatorImage;
    public float indicatorStartXValue;
    public float indicatorMoveValue;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitItemManager()
    {
        foreach (GameObject card in bagSlotImages) card.SetActive(false);
        bagSlots = new List<GameObject>();
        availableSlots = 1;
        SelectSlot(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleBagSlots(int count)
    {
        for (int i = 0; i < count; i++) bagSlotImages[i].SetActive(true);
        for (int i = count; i < bagSlotImages.Count; i++) bagSlotImages[i].SetActive(false);

        var slots = new List<GameObject>();
        for (int i = 0; i < count; i++) slots.Add(i < bagSlots.Count ? bagSlots[i] : null);
        bagSlots = slots;
        availableSlots = count + 1;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateBagSlotHotkeyTexts() => WriteHotkeys();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshBagSlotHotkeyTexts() => WriteHotkeys();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchSlot() => SelectSlot((currentSlotIndex + 1) % availableSlots);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchToSlot(int slotIndex)
    {
        if (slotIndex >= 0 && slotIndex < availableSlots) SelectSlot(slotIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }

    private void SelectSlot(int index)
    {
        currentSlotIndex = index;
        heldItem = index == 0 ? baseSlotItem : bagSlots[index - 1];
    }

    private void WriteHotkeys()
    {
        for (int i = 0; i < bagSlotHotkeyTexts.Count; i++)
        {
            if (bagSlotHotkeyTexts[i] == null) continue;
            bagSlotHotkeyTexts[i].text = (i + 1).ToString();
            bagSlotHotkeyTexts[i].gameObject.SetActive(true);
        }
    }
}
