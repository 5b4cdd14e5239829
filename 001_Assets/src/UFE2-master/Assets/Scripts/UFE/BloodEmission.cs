/// <summary>
/// Bundles air_quantity, ground_quantity and start_speed as public integers, all set by one
/// constructor with no checks.
/// </summary>
public class BloodEmission {
    public int air_quantity;
    public int ground_quantity;
    public int start_speed;

    public BloodEmission(int air_quantity, int ground_quantity, int start_speed)
    {
        this.air_quantity = air_quantity;
        this.ground_quantity = ground_quantity;
        this.start_speed = start_speed;
    }
}
