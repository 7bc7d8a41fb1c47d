/*
 * Abstract contract for a player's visual model: subclasses implement setup, loading, per-frame
 * update, visibility, parenting and weapon binding, and the enum lists the cut scenes a model can
 * report.
 */
using UnityEngine;

public abstract class PlayerModel
{
	public enum CutSceneType
	{
		None,
		MeleeKill,
		MeleeFail,
		PlantingBomb,
		DetonateBomb,
		DefuseBomb,
		PlayerDeath,
		PlayerWasExploded,
		TimerExpired,
		TutorialHitting,
	}

	/// <summary>
	/// Callback that receives the type of the finished cut scene.
	/// </summary>
	public delegate void CutSceneCompleteDelegate(CutSceneType type);

	public abstract void Init();
	public abstract void Load();

	public abstract void Update();

	public abstract void Show();
	public abstract void Hide();

	public abstract void BindTo(Transform parent);

	public abstract void BindWeapon(Weapon weapon);
	public abstract void SwitchWeapon(Weapon weapon);
}
