/*
 * A test driver that fires in bursts. When both timers are zero it starts attacking. A positive
 * burst timer counts up to burstDuration, then stops the attack and hands over to the cooldown
 * timer, which counts up to coolDownDuration and returns to zero.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Test/Test_AttackController0")]
public class Test_AttackController0 : MonoBehaviour
{
    public AttackBehaviorInterface shootingInterace;
    public float burstDuration;
    public float coolDownDuration;

    protected float burstTimer = 0.0f;
    protected float coolDownTimer = 0.0f;

    private void Start()
    {
    }

    // Update is called once per frame
    void Update ()
    {
        if (burstTimer > 0.0f)
        {
            burstTimer += Time.deltaTime;
            if (burstTimer > burstDuration)
            {
                shootingInterace.StopAttacking();
                burstTimer = 0.0f;
                coolDownTimer += Time.deltaTime;
            }
        }
        else if (coolDownTimer > 0.0f)
        {
            coolDownTimer += Time.deltaTime;
            if (coolDownTimer > coolDownDuration)
            {
                coolDownTimer = 0.0f;
            }
        }
        else
        {
            shootingInterace.StartAttacking();
            // Seeding the timer with deltaTime moves the next frame into the burst branch. A
            // burstDuration of 1 and a coolDownDuration of 2 give about one second of attack and
            // two of rest.
            burstTimer += Time.deltaTime;
        }
	}
}
