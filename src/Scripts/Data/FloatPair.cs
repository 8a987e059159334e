/*
 * Holds a total and a damage value as a pair, in int and float forms; the constructors default
 * damage to zero, and Set overwrites both fields at once.
 */
using System;
using UnityEngine;

[Serializable]
public class IntergerPair{
    public int total;
    public int damage;

    public IntergerPair(int a, int b = 0) {
        this.total = a;
        this.damage = b;
    }
    public void Set(int a, int b) {
        this.total = a;
        this.damage = b;
    }
}


[Serializable]
public class FloatPair{
    public float total;
    public float damage;

    public FloatPair(float a, float b = 0) {
        this.total = a;
        this.damage = b;
    }
    public void Set(float a, float b) {
        this.total = a;
        this.damage = b;
    }

    /// <summary>
    /// Returns a separate instance, so later Set calls on the copy leave this pair unchanged.
    /// </summary>
    public FloatPair Copy() {
        return new FloatPair(this.total, this.damage);
    }
}
