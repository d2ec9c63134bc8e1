/*
 * Holds a creature's health, armor and frost, with health starting at 10 of 10.
 */
using UnityEngine;
using Newtonsoft.Json;


public class CreatureData
{
    public int maxHealth = 10;
    public int currentHealth = 10;

    public int currentArmor;
    public float currentFrost;
}
