/// <summary>
/// Wraps degrees into (-180, 180]: 370 becomes 10, and -190 (remainder keeps the sign) becomes 170.
/// </summary>
public static class AngleController
{
    public static float CorrectAngle(float angle)
    {
        angle %= 360.0f;
        if (angle > 180.0f)
        {
            angle -= 360.0f;
        }
        else if (angle <= -180.0f)
        {
            angle += 360.0f;
        }
        return angle;
    }
}
