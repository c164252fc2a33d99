/*
 * Drives a CharObjes test from a 3×3 grid of OnGUI buttons in the lower half of the screen. Start
 * initializes the units before putting them into idle, because every action method relies on that
 * setup.
 */
using UnityEngine;

public class charCheckController : MonoBehaviour
{	
	public CharObjes units;

	void Start ()
    {
        units.Inithalize();
        units.IdleStart();
    }

    void OnGUI()
    {
        // Nine labels for nine cells; the empty last label reaches the default case and does
        // nothing.
        string[] strbuf = { "UnitsAttack", "Walk", "Idle", "Damage", "Dead", "TargetAttack", "EnemyAttack", "WinPose", ""};
        int width = Screen.width;
        int height = Screen.height;

        // Each cell is a third of the screen width and a sixth of its height: on 960×540 the cells
        // are 320×90 and the rows start at y 270, 360 and 450.
        int posX = width / 3;
        int posY = height / 2 / 3;

        int strCount = 0;

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                int tmpPosX = posX * j;
                int tmpPosY = height / 2 + posY * i;

                Rect rect = new Rect(tmpPosX, tmpPosY, posX, posY);

                if (GUI.Button(rect, strbuf[strCount]))
                {
                    switch (strbuf[strCount])
                    {
                        case "UnitsAttack":
                            units.UnitsAttackStart();
                            break;
                        case "Walk":
                            units.WalkStart();
                            break;
                        case "Idle":
                            units.IdleStart();
                            break;
                        case "Damage":
                            units.DamageStart();
                            break;
                        case "Dead":
                            units.DeadStart();
                            break;
                        case "TargetAttack":
                            units.TargetAttack();
                            break;
                        case "EnemyAttack":
                            units.EnemyAttackStart();
                            break;
                        case "WinPose":
                            units.WinPoseStart();
                            break;
                        default:
                            break;
                    }
                }

                 strCount++;
            }
        }
        
    }
}
