// Stand-in for the first-person player and AI event handlers: events are objects of delegates. The
// player's are bound to a small inventory, its Weapons (id = place + 1), ammo and health.
using System;
using System.Collections.Generic;
using UnityEngine;

public class vp_Value<V> { public Func<V> Get; public Action<V> Set; }
public class vp_Message<V> { public Action<V> Send; }
public class vp_Message<V, R> { public Func<V, R> Send; }
public class vp_Attempt { public Func<bool> Try; }
public class vp_Attempt<V> { public Func<V, bool> Try; }
public class vp_Attempt<V1, V2> { public Func<V1, V2, bool> Try; }
public class vp_Activity { public bool Active; }
public class vp_Activity<V> : vp_Activity { public Func<V, bool> TryStart; }

public class vp_AIEventHandler : MonoBehaviour { public vp_Activity Dead = new(); }

public class vp_FPInput : MonoBehaviour { public bool ForceCursor; }

public class vp_SimpleInventory : MonoBehaviour { }

public class vp_FPPlayerEventHandler : MonoBehaviour
{
	public string[] Weapons = new string[0];

	public vp_Message<string, int> GetItemCount = new();
	public vp_Attempt<string, int> AddItem = new();
	public vp_Attempt<string, int> RemoveItem = new();
	public vp_Activity<int> SetWeapon = new();
	public vp_Attempt<string> SetWeaponByName = new();
	public vp_Attempt SetNextWeapon = new();
	public vp_Attempt SetPrevWeapon = new();
	public vp_Value<int> CurrentWeaponID = new();
	public vp_Value<string> CurrentWeaponName = new();
	public vp_Value<int> CurrentWeaponAmmoCount = new();
	public vp_Value<float> Health = Stored(1f);
	public vp_Activity Dead = new();
	public vp_Value<bool> AllowGameplayInput = Stored(true);
	public vp_Message<string> HUDText = new();
	public vp_Message<float> HUDDamageFlash = new();

	readonly Dictionary<string, int> items = new();
	readonly Dictionary<int, int> ammo = new();
	int weapon;

	public vp_FPPlayerEventHandler()
	{
		GetItemCount.Send = name => items.GetValueOrDefault(name);
		AddItem.Try = (name, amount) => { items[name] = GetItemCount.Send(name) + amount; return true; };
		RemoveItem.Try = (name, amount) => GetItemCount.Send(name) >= amount && AddItem.Try(name, -amount);
		SetWeapon.TryStart = id =>
		{
			if (id < 1 || id > Weapons.Length || GetItemCount.Send(Weapons[id - 1]) == 0)
				return false;
			weapon = id;
			return true;
		};
		SetWeaponByName.Try = name => SetWeapon.TryStart(Array.IndexOf(Weapons, name) + 1);
		SetNextWeapon.Try = () => SetWeaponAfter(1);
		SetPrevWeapon.Try = () => SetWeaponAfter(-1);
		CurrentWeaponID.Get = () => weapon;
		CurrentWeaponName.Get = () => weapon == 0 ? null : Weapons[weapon - 1];
		CurrentWeaponAmmoCount.Get = () => ammo.GetValueOrDefault(weapon);
		CurrentWeaponAmmoCount.Set = count => ammo[weapon] = count;
		Action<float> setHealth = Health.Set;
		Health.Set = value =>
		{
			setHealth(value);
			if (value <= 0)
				Dead.Active = true;
		};
	}

	static vp_Value<T> Stored<T>(T value) => new() { Get = () => value, Set = v => value = v };

	bool SetWeaponAfter(int step)
	{
		int n = Weapons.Length;
		for (int i = 1; i <= n; i++)
			if (SetWeapon.TryStart(((weapon - 1 + step * i) % n + n) % n + 1))
				return true;
		return false;
	}

	/// <summary>
	/// Binds only HUDText and HUDDamageFlash, to the target's OnMessage_ methods, and replaces any
	/// earlier receiver. The library's handler binds every event the target has a method for, by
	/// name prefix, and lets several targets receive one message.
	/// </summary>
	public void Register(object target)
	{
		HUDText.Send = (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), target, "OnMessage_HUDText");
		HUDDamageFlash.Send = (Action<float>)Delegate.CreateDelegate(typeof(Action<float>), target, "OnMessage_HUDDamageFlash");
	}
}
