/*
 * Produces steering input for a Fxxker body as a computer player. Start draws a level from 0 to 9
 * and starts frame-sampled timers that switch the daze and tired flags on for a while, plus the
 * trap flag above level 3. GetInputDirection turns those flags and the distance to the target
 * player into a direction.
 */
using UnityEngine;
using DG.Tweening;
using System.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using System;

public class BotFxxker :MonoBehaviour
{
    public Fxxker fxxker;
    public int level;
    public bool isDaze;
    public bool isTired;
    public bool isTrap;
    public bool isTraping;
    private void Awake()
    {
        fxxker = GetComponent<Fxxker>();
    }
    private void Start()
    {
        level =  UnityEngine.Random.Range(0,10);
        // The integer Range excludes 10, so the clamp only keeps level within 0–9.
        level = Mathf.Max(0, Mathf.Min(9, level));
        // Daze recurs every 60*(3+level) frames and lasts (10-level)/4 seconds; level 0 gives 180
        // frames and 2500 ms.
        this.gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(60 * (3+level)).Subscribe(async x => {
            isDaze = true;
            await Task.Delay(1000*(10-level)/4);
            isDaze = false;
        });
        this.gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(60 * (17+level)).Subscribe(async x => {
            isTired = true;
            await Task.Delay(1000*(10-level)/2);
            isTired = false;
        });
        if(level>3)
        {
            // Level 4 traps every 1200 frames for 4000 ms, and level 9 every 600 frames for 6500
            // ms.
            this.gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(60 * (28-level*2)).Subscribe(async x => {
                isTrap = true;
                await Task.Delay(1000*(4+level)/2);
                isTrap = false;
            });
        }

    }
    public Vector2 GetInputDirection()
    {
        if(fxxker.targetPlayer != null || fxxker.findPlayer())
        {
            var dis = Vector3.Distance(transform.position, fxxker.targetPlayer.transform.position);
            if(isDaze && dis >2)
            {
                return Vector2.zero;
            }
            if(isTired && dis>3)
            {
                return Vector2.zero;
            }
            // True when the target lies to the bot's left, so -1 on x heads toward it.
            var isLeft = transform.position.x - fxxker.targetPlayer.transform.position.x>0;
            if( isTrap || isTraping)
            {
                return MakeTrap(isLeft,dis);            
            }
            if(fxxker.mInput.sqrMagnitude >= 0.99f)
            {
                return Move(isLeft);
            }
            else
            {
                return new Vector2(isLeft?-1:1,0);
            }
        }
        return Vector2.zero;
    }
    public Vector2 MakeTrap(bool isLeft,float dis)
    {
        // isTraping latches inside 1.8 units, so trapping outlasts isTrap until the distance
        // exceeds 3.
        if(dis>3)
        {
            isTraping = false;
            return new Vector2(isLeft?-1:1,-.05f);
        }
        else if(dis>1.8)
        {
            return new Vector2(isLeft?-1:1,-.05f);
        }
        else
        {
            isTraping = true;
            return Move(!isLeft);
        }
    }
    public Vector2 Move(bool isLeft)
    {
        // Integer division: level 9 gives 11 degrees. Turning about Y works because mInput keeps
        // the stick's y in z.
        var angle = (7+level/2)* (isLeft?-1:1);
        var dir = Quaternion.Euler(0,angle,0) * fxxker.mInput ;
        return new Vector2(dir.x,dir.z);
    }
}
