using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static fields carry the menu's choices into the battle scene across level loads.
/// </summary>
public class GameSettings 
{
	// number of AI that's actively spawned in the game
	public static int ENEMY_ACTIVE = 10;
	
	// number of AI to be spawned in the game
	public static int NO_OF_ENEMIES = 50;
	
	// time limit of the battle
	public static int TIME_LIMIT = 300;
	
	// default AI damage number (multiplier)
	public static float ENEMY_DAMAGE_MULTIPLIER = 1.0f;
	
	// coins from kills, spent in the gun shop on OWNED_GUNS
	public static int COINS = 0;
	public static List<string> OWNED_GUNS = new List<string>();
}
