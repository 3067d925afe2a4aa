/*
 * Extension methods that set the value of a Slider, Toggle or InputField without firing its change
 * listeners. They swap in an empty event for the assignment and then restore the original event.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UIExtensions 
{
  /// <summary>
  /// These listener-free events are created once and shared by every call, since they only stand in
  /// for a moment.
  /// </summary>
  static private Slider.SliderEvent emptySliderEvent = new Slider.SliderEvent ();
  static private Toggle.ToggleEvent emptyToggleEvent = new Toggle.ToggleEvent ();
  static private InputField.OnChangeEvent emptyInputFieldEvent = new InputField.OnChangeEvent ();

  public static void SetValue (this Slider instance, float value)
  {
    var origin = instance.onValueChanged;
    instance.onValueChanged = emptySliderEvent;
    instance.value = value;
    instance.onValueChanged = origin;
  }
  
  public static void SetValue (this Toggle instance, bool value)
  {
    var origin = instance.onValueChanged;
    instance.onValueChanged = emptyToggleEvent;
    instance.isOn = value;
    instance.onValueChanged = origin;
  }
  
  public static void SetValue (this InputField instance, string value)
  {
    var origin = instance.onValueChanged;
    instance.onValueChanged = emptyInputFieldEvent;
    instance.text = value;
    instance.onValueChanged = origin;
  }
}
