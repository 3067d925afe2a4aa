/*
 * Runs a storm cycle through update: it stays idle until gameTime passes nextTime, then level
 * rises toward 1, and after 360 time units the storm recedes. When level reaches 0, end schedules
 * the next storm. Each call recomputes skyTint and lightningAdd for other code to read.
 */
using UnityEngine;

public class RainStorm : MonoBehaviour
{
    public ParticleSystem particles;
    public const float RAIN_THRESHOLD = 0.35f;

    [HideInInspector] public float level = 0;
    [HideInInspector] public bool isReceding = false;
    [HideInInspector] public int time = 0;
    [HideInInspector] public int nextTime;
    [HideInInspector] public float skyTint = 1;
    [HideInInspector] public float lightningAdd = 0;

    float lightningTime = 0;
    int lightningCounter = 0;
    bool isLightning = false;

    public void update()
    {
        // Manage our play time.
        if (level == 0)
        {
            // Lets not expire immediately.
            if (InGame.instance.gameTime > nextTime)
            {
                Debug.Log("storm starting");
                // A level just above zero leaves the idle branch on the next call without starting
                // the rain particles.
                level = 0.01f;
                time = InGame.instance.gameTime;
            }
        }
        // Do our recede logic.
        else if (isReceding)
        {
            // Recedes at 0.5 per second, twice the ramp-up rate, scaled by game speed. At speed 1,
            // a full storm takes 4 seconds to build and 2 to fade.
            level -= 0.5f * Time.deltaTime * InGame.instance.speedMultiplier;
            if (level <= RAIN_THRESHOLD)
            {
                particles.Stop();
            }
            if (level <= 0)
            {
                end();
            }
        }
        // 6 hours passed since the storm started.
        else if (InGame.instance.gameTime - time > 360)
        {
            Debug.Log("storm starting to recede");
            isReceding = true;
        }
        // Otherwise we're starting up.
        else if (level < 1)
        {
            level = Mathf.Min(1, level + 0.25f * Time.deltaTime * InGame.instance.speedMultiplier);
        }

        skyTint = 1;
        lightningAdd = 0;

        // Make the sky dimmer.
        if (level > 0) 
        {
            // Dims the sky linearly, from 1 with no storm to 0.5 at level 1.
            skyTint -= level * 0.5f;
        }

        // Start our particles.
        if (level > RAIN_THRESHOLD && !particles.isPlaying)
        {
            particles.Play();
        }
        // Add some random lightning to make us hate it.
        float realtime = Time.realtimeSinceStartup;
        // During a flash, lightningAdd alternates between 1 and 0 on each call for 0.1 real
        // seconds, so the length of a flash does not depend on game speed.
        if (isLightning)
        {
            if (lightningCounter % 2 == 0)
            {
                lightningAdd = 1;   
            }
            
            lightningCounter++;

            if (realtime - lightningTime > 0.1f)
            {                
                isLightning = false;
            }
        }
        else if (level > 0.5f && Random.Range(0, 150) == 0)
        {
            isLightning = true;
            lightningTime = realtime;
            lightningCounter = 0;
            if (Random.Range(0, 3) == 0)
            {
                Sound.play("Thunder");
            }
        }
    }

    public void end()
    {
        Debug.Log("Storm has ended.");

        // Reset all our storm params.
        level = 0;
        isReceding = false;

        // Now that it's raining, let's show some mercy and dry off the plants.
        foreach (Item item in Item.expirableItems)
        {
            if (item.type.itemClass == ItemClass.GROWINGPLANT)
            {
                // Sets each growing plant's age to exactly its lifespan.
                item.bornTime = InGame.instance.gameTime - item.type.lifespan;
            }
        }
        
        // Random.Range with ints excludes the maximum, so this gives 3 to 7 days. The next start
        // is counted from when this storm started, plus under one extra day.
        int daysUntilNext = Random.Range(0, 5) + 3;
        nextTime = time + InGame.TIME_UNITS_PER_DAY * daysUntilNext + Random.Range(0, InGame.TIME_UNITS_PER_DAY);
    }

    public void cleanup()
    {
        particles.Stop();        
        level = 0;
        isReceding = false;
        time = 0;
        nextTime = 0;
    }
}
