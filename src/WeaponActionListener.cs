/// <summary>
/// Receives notice of a weapon's shot and of finished zoom, reload and drawing steps.
/// </summary>
public interface WeaponActionListener
{
    void OnShot(Weapon weapon);
    void ZoomInFinished();
    void ZoomOutFinished();
    void ReloadFinished();
    void DrawingOutFinished();
    void DrawingInFinished();
}
