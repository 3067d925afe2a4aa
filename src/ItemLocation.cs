using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Can contain Items that are not on Tiles. Could be Inventory, or Container Item type.
/// </summary>
public class ItemLocation : MonoBehaviour {

  public ItemLocationType locationType;

  private List<Item> _containerItems;
  /// <summary>
  /// The list is created on first access and never returns null.
  /// </summary>
  public List<Item> containerItems {
    get {
      if(_containerItems == null) {
        _containerItems = new List<Item>();
      }
      return _containerItems;
    }
  }

  /// <summary>
  /// A capacity of 0 means the location has no limit, because isFull is then never true.
  /// </summary>
  public int capacity {
    get {
      switch(locationType) {
      case ItemLocationType.INVENTORY:
        return 6;
      case ItemLocationType.ITEM:
        return (this as Item).type.containerSpace;
        default:
        return 0;
      }
    }
  }

  public int itemCount {
    get { return containerItems.Count; }
  }

  // Will this Location accept more Items?
  public bool isFull {
    get { return capacity > 0 && itemCount >= capacity; }
  }

  /// <summary>
  /// Each setLocation(null) removes the first item from this list, so the loop ends once the list
  /// is empty.
  /// </summary>
  public void removeAllItems() {
    while(itemCount > 0) {
      containerItems [0].setLocation (null);
    }
  }

  //Dispose of all the Items while self-destructing.
  public void freeItems() {
    while(itemCount > 0) {
      containerItems [0].free ();
    }
  }

  public virtual void removeItem(Item item) {
  }

  public virtual void addItem(Item item) {
  }
}
