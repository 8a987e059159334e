/*
 * Holds a non-negative integer that is edited through increase and decrease buttons and a
 * three-character numeric input field, and notifies listeners through delegates when it changes.
 * The buttons step the value between 0 and maxValue, while typed input is parsed and clamped to
 * maxValue when editing ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class NumericSlider : MonoBehaviour {
	public delegate void MultiDelegate ();
	public MultiDelegate IncreaseDelegate;
	public MultiDelegate DecreaseDelegate;
	public MultiDelegate EitherChangeDelegate;

	int _numValue = 0;

	public InputField valueLabel;
	public Button decrease;
	public Button increase;

	public int maxValue = 32;
	
	public int numValue {
		get {
			return _numValue;
		}
		// Ignores unchanged or negative values. It fires EitherChangeDelegate, then Increase or
		// Decrease depending on the direction, and only then refreshes the label.
		set {
			if (value != _numValue) {
				if (value >= 0) {
					int oldVal = _numValue;
					_numValue = value;
					if (EitherChangeDelegate != null) {
						EitherChangeDelegate();
					}
					if (IncreaseDelegate != null && _numValue > oldVal) {
						IncreaseDelegate();
					}
					if (DecreaseDelegate != null && _numValue < oldVal) {
						DecreaseDelegate();
					}
					if (valueLabel != null) {
						valueLabel.text = _numValue.ToString();
					}
				}
			}
		}
	}
	/// <summary>
	/// Sets the value without firing delegates or checking for negatives, and only refreshes the
	/// label.
	/// </summary>
	public int numValueRaw {
		get {
			return _numValue;
		}
		set {
			if (value != _numValue) {
				_numValue = value;
				if (valueLabel != null) {
					valueLabel.text = _numValue.ToString();
				}
			}
		}
	}

	// Use this for initialization
	void Start () {
		if (decrease != null) {
			decrease.onClick.RemoveAllListeners();
			decrease.onClick.AddListener(Decrease);
		}
		if (increase != null) {
			increase.onClick.RemoveAllListeners();
			increase.onClick.AddListener(Increase);
		}
		if (valueLabel != null) {
			valueLabel.contentType = InputField.ContentType.IntegerNumber;
			valueLabel.characterLimit = 3;
			valueLabel.text = _numValue.ToString();
			valueLabel.textComponent.text = valueLabel.text;
			// Example with maxValue 32: typing 50 stores 32 and shows "32". Typing -5 is refused
			// by the numValue setter, so the label reverts to the old value. Text that cannot be
			// parsed restores the current value.
			valueLabel.onEndEdit.AddListener((string arg0) => {
				int val = numValueRaw;
				if (!int.TryParse(valueLabel.text, out val)) {
					val = numValueRaw;
					valueLabel.text = val.ToString();
				}
				if (val != numValueRaw) {
					numValue = Mathf.Min(val, maxValue);
					valueLabel.text = numValueRaw.ToString();
				}
			});
		}
	}

	public void InputFieldForceUpdate () {
		if (valueLabel != null) {
			valueLabel.text = numValueRaw.ToString();
		}
	}

	public void Increase () {
		if (numValue < maxValue) { numValue++; }
	}
	public void Decrease () {
		if (numValue > 0) { numValue--; }
	}
	
}
