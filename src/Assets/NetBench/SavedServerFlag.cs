/*
 * A serializable name and boolean pair, built empty or from both values.
 */
using System;

[Serializable]
public class SavedServerFlag {
	public string name;
	public bool value;

	public SavedServerFlag(){
	}

	public SavedServerFlag(string name, bool value){
		this.name = name;
		this.value = value;
	}
}
