/*
 * Makes a bird leave the map, either by flying up and away in a widening spiral (Fly) or by
 * hopping away from the avatar along the terrain (Walk), and then hides it. Both ways set the gone
 * flag and strip the click handling from the bird's parent. Fly also opens a coin quest banner
 * when a level selector exists. The gone flag is saved through the SaveableScript byte methods,
 * and loading a gone bird strips its clickables and hides it without any animation.
 */
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using System.Collections;
using System.IO;
using UnityEngine;

public class BirdFlyAway : SaveableScript
{
    private bool flown = false;

    private void OnEnable()
    {
    }

    public void Fly()
    {
        flown = true;
        StartCoroutine(FlyInternal());
        DeleteClickables();
        if(AdventureMapLevelSelector.HasInstance)
        {
            QuestCompletionBanner.Open(3.0f, QuestAsset.QuestRewardType.Coins);
        }
    }

    public void Walk()
    {
        flown = true;
        StartCoroutine(WalkInternal());
        DeleteClickables();
    }

    IEnumerator WalkInternal()
    {
        // Negating avatar-minus-bird gives a vector pointing away from the avatar. Zeroing y keeps
        // the motion horizontal, because height comes from the terrain raycast.
        Vector3 direction = -(AvatarNavigator.Instance.transform.position - transform.position).normalized;
        direction.y = 0;
        Quaternion targetAngle = Quaternion.LookRotation(-direction, Vector3.up);
        int terrainLayer = 1 << LayerMask.NameToLayer("Terrain");
        Renderer renderer = GetComponentInChildren<Renderer>();

        // The alpha is clamped to at most 1 and falls 0.4 per second from 2.5. The bird stays
        // opaque for the first 3.75 s and would reach zero at 6.25 s.
        float alpha = 2.5f;
        float time = 0;
        // time falls while the bird is visible and rises while it is off-screen, so the loop ends
        // once its off-screen time exceeds its visible time by more than one second.
        while(time < 1)
        {
            time -= Time.deltaTime;
            Vector3 previousPos = transform.position;
            // The factor |sin(2t)·2| pulses between 0 and 2, so the bird moves forward in hops
            // rather than at a steady speed.
            transform.position += direction * Time.deltaTime * Mathf.Abs(Mathf.Sin(time * 2) * 2.0f);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetAngle, Time.deltaTime * 300);
            // The bird is snapped onto terrain hit within 15 units below it, then lifted 1 to 3
            // units by the same hop curve. If the ray misses, it keeps its current height.
            if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 15, terrainLayer))
                transform.position = hit.point + new Vector3(0, 1 + Mathf.Abs(Mathf.Sin(time * 2)) * 2f, 0);

            alpha -= Time.deltaTime * 0.4f;
            renderer.material.color = new Color(1, 1, 1, System.Math.Min(1, alpha));

            // For example, after 2 visible seconds time is -2, so the bird must then stay
            // off-screen for another 3 seconds before the loop exits.
            if (!renderer.isVisible)
                time += 2 * Time.deltaTime;
            yield return null;
        }
        gameObject.SetActive(false);
    }

    void DeleteClickables()
    {
        // This needs the parent to carry a MapObjectClickable; otherwise GetComponent returns null
        // and this line throws.
        transform.parent.GetComponent<MapObjectClickable>().enabled = false;
        Destroy(transform.parent.GetComponent<Collider>());
    }
    
    IEnumerator FlyInternal()
    {
        // Over 6 seconds the bird climbs 2 units per second (12 in all). Its turn angle grows 1
        // radian per second and its horizontal speed rises from 1 to 7.
        float time = 6; // seconds
        float speed = 1;
        float angle = transform.eulerAngles.y;
        while (time > 0)
        {
            time -= Time.deltaTime;
            transform.position += new Vector3(Mathf.Sin(angle) * speed, 2f, Mathf.Cos(angle) * speed) * Time.deltaTime;
            // 57.29578 is 180/π, which turns the radian angle into a yaw in degrees. The 180
            // offset turns the model to face away from its travel heading.
            transform.eulerAngles = new Vector3(0, 57.29578f * angle + 180, 0);
            angle += Time.deltaTime;
            speed += Time.deltaTime;
            yield return null;
        }
        gameObject.SetActive(false);
    }

    public override byte[] SerializeBytes()
    {
        using (MemoryStream mem = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(mem))
            {
                // The layout is an Int32 version (0) followed by one bool. DeserializeBytes must
                // read them in the same order.
                writer.Write(0); //version
                writer.Write(flown);
            }
            return mem.ToArray();
        }
    }

    public override void DeserializeBytes(byte[] bytes)
    {
        using (MemoryStream mem = new MemoryStream(bytes))
        {
            using (BinaryReader reader = new BinaryReader(mem))
            {
                // A short or damaged byte array is logged instead of thrown; if a read fails, the
                // bird keeps its current flown value.
                try
                {
                    reader.ReadInt32(); //version
                    flown = reader.ReadBoolean();
                    if (flown)
                    {
                        DeleteClickables();
                        gameObject.SetActive(false);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
