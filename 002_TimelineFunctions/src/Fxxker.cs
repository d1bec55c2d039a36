/*
 * Drives a physics fighter body with a swinging weapon. SetInput stores input in the x-z plane,
 * and FixedUpdate turns it into motor speeds: the hinge motor steers toward the input angle, and
 * the weapon's slider motor extends in proportion to the input's squared length. SetWeapon and the
 * hingJoint getter record base torque, limit and mass values, which UpdateScale multiplies by a
 * scale that SetScale tweens. Every 60 frames, and whenever a target is needed, findPlayer picks
 * the nearest other Player-tagged object.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class Fxxker : MonoBehaviour
{
    public Rigidbody2D weapon;
    HingeJoint2D _hingJoint = null;
    /// <summary>
    /// Looks on this object first, then in children. Only a joint found in children is connected to
    /// this body; the joint found has its base torque recorded. Unity's null check makes a destroyed
    /// joint trigger a new lookup.
    /// </summary>
    public HingeJoint2D hingJoint
    {
        get
        {
            if(_hingJoint)
            {
                return _hingJoint;
            }
            else
            {
                _hingJoint = gameObject.GetComponent<HingeJoint2D>();
                if(_hingJoint==null)
                {
                    _hingJoint = gameObject.GetComponentInChildren<HingeJoint2D>();
                    if(_hingJoint)
                    {
                        // Re-entering the getter returns the just-cached field, so this does not
                        // search again.
                        this.hingJoint.connectedBody = mRb;
                    }
                }
                if(_hingJoint)
                {
                    // 为新赋值的hingJoint更新可转参数
                    baseHingeJointMotor = hingJoint.motor.maxMotorTorque;
                }
                return _hingJoint;
            }
        }
    }
    public SliderJoint2D sliderJoint = null;
    /// <summary>
    /// Gain per degree of angle error for the hinge motor; FixedUpdate clamps the product to ±800.
    /// </summary>
    public float hingeMotorSpeed = 33.3333f;
    public float sliderMotorSpeed = 33.3333f;

    public Vector3 lastInput;
    /// <summary>
    /// Stick x goes to x and stick y to z; y stays zero.
    /// </summary>
    public Vector3 mInput;
    public Rigidbody2D mRb;

    public GameObject targetPlayer;
    public GameObject hud;
    // 基础自转马达的力矩值
    public float baseHingeJointMotor = 0;
    /// <summary>
    /// Captured from the weapon's slider joint in SetWeapon and scaled by UpdateScale.
    /// </summary>
    public float baseSliderJointMotor = 0;
    public float baseSliderJointMaxLimit = 0;

    public float baseMass = 0;
    public float baseWeaponMass = 0;

    public TweenerCore<float, float, FloatOptions> scaleTween;
    public float targetScale = 1;
    public float currentScale = 1;

    protected virtual void Awake()
    {
        mRb = GetComponent<Rigidbody2D>();
        baseMass = mRb.mass;
        // Used when no weapon is set; SetWeapon replaces it with the weapon's mass.
        baseWeaponMass = 1;
        // When the weapon has a slider joint, this runs the hingJoint getter, so the hinge base
        // torque is also recorded here.
        SetWeapon(weapon);

        // 查找player
        this.gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(60).Subscribe(x => {
            this.findPlayer();
        });
    }

    // for antiGrav
    public virtual void DestoryWeapon()
    {
        if (weapon != null)
        {
            if (sliderJoint != null)
            {
                sliderJoint.connectedBody = null;
            }
            GameObject.Destroy(weapon.gameObject);
        }
    }
    public virtual void SetWeapon(Rigidbody2D weapon)
    {
        this.weapon = weapon;
        if (weapon)
        {
            weapon.tag = "Weapon"; // 不推荐使用tag来标记连接

            // 这里更新武器质量
            baseWeaponMass = weapon.mass;

            // 这里让武器和本体间产生的碰撞都变成不生效（武器不会和主体发生任何碰撞）
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), weapon.GetComponent<Collider2D>());
            sliderJoint = weapon.GetComponent<SliderJoint2D>();
            if (sliderJoint)
            {
                // update reference weight for sliderJoint AND hingeJoint
                baseSliderJointMotor = sliderJoint.motor.maxMotorTorque;
                baseSliderJointMaxLimit = sliderJoint.limits.max;
                
                // +++++++++++绑定连接器旋转动画
                // 武器关联刚体hingeJoint置正
                this.hingJoint.transform.rotation = Quaternion.Euler(Vector3.zero);
                // 武器关联刚体hingeJoint 连接至武器本体
                sliderJoint.connectedBody = this.hingJoint.GetComponent<Rigidbody2D>();
                // 武器关联刚体hingeJoint从锚到武器本体
                this.hingJoint.transform.rotation = Quaternion.Euler(new Vector3(0,0,-90)); 
            }
        }
    }
    /// <summary>
    /// Zeroes both velocities, puts the hinge back at -90 degrees (the pose SetWeapon leaves it in)
    /// and moves the weapon onto the body.
    /// </summary>
    public virtual void Spawn(Vector3 pos)
    {
        this.transform.position = pos;
        this.mRb.velocity = Vector2.zero;
        // 重置位置
        if (this.hingJoint != null)
        {
            this.hingJoint.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -90));
        }
        if (this.weapon != null)
        {
            this.weapon.transform.position = this.transform.position;
            this.weapon.velocity = Vector2.zero;
        }
    }

    protected virtual void Update()
    {

    }
    private void FixedUpdate()
    {
        // Without a hinge there is nothing to drive, so input is ignored.
        if(this.hingJoint == null)
        {
            return;
        }
        if(!mInput.Equals(Vector3.zero))
        {
            // Tiny but nonzero input keeps the motors on at zero speed, holding the current pose.
            // Zero input instead turns the hinge motor off so it swings freely.
            if (mInput.magnitude < 0.1f)
            {
                this.hingJoint.useMotor = true;
                // 旋转
                JointMotor2D m_hMotor = this.hingJoint.motor;
                m_hMotor.motorSpeed = 0;
                this.hingJoint.motor = m_hMotor;
                // Soft --balane
                if (this.sliderJoint != null)
                {
                    // 弹射
                    JointMotor2D m_sMotor = this.sliderJoint.motor;
                    m_sMotor.motorSpeed = 0;
                    this.sliderJoint.motor = m_sMotor;
                }
            }
            else
            {
                // Hard -- hip flip
                if (targetPlayer != null || findPlayer())
                {
                    var left = transform.position.x - targetPlayer.transform.position.x>0;
                    // Flips the body whenever its scale sign faces away from the target: a
                    // positive x scale with the target on the left, or a negative one with it on
                    // the right.
                    if(
                         (transform.localScale.x>0 && left) ||  (transform.localScale.x<0 && !left) 
                    )
                    {
                        GameUtil.FlipWithoutChildren(transform, "Hair");
                    }
                }
                // Soft -- balance
                var eulerAngle = -Mathf.Atan2(mInput.x, mInput.z) * Mathf.Rad2Deg;
                var deltaAngle = getMotorSpeed(- hingJoint.jointAngle,   eulerAngle);

                JointMotor2D m_hMotor = this.hingJoint.motor;
                // Proportional control: a 30-degree error times 33.3333 is about 1000, which is
                // clamped to 800.
                m_hMotor.motorSpeed = Mathf.Clamp( deltaAngle *hingeMotorSpeed , -800 ,800);
                this.hingJoint.useMotor = true;
                this.hingJoint.motor = m_hMotor;
                if (this.sliderJoint != null)
                {
                    JointMotor2D m_sMotor = this.sliderJoint.motor;
                    // The target extension is the limit range times the squared input, less the
                    // current translation; half input asks for a quarter of the range.
                    float targetTranslate = mInput.sqrMagnitude*(sliderJoint.limits.max - sliderJoint.limits.min) - sliderJoint.jointTranslation;
                    m_sMotor.motorSpeed = Mathf.Clamp(targetTranslate * sliderMotorSpeed, -50, 50);
                    this.sliderJoint.motor = m_sMotor;
                }
            }
        }
        else
        {
            // Zero input stops both motors. Only the hinge motor is switched off; the slider
            // motor's on/off state is left unchanged.
            JointMotor2D m_hMotor = this.hingJoint.motor;
            m_hMotor.motorSpeed = 0;
            this.hingJoint.motor = m_hMotor;
            this.hingJoint.useMotor = false;
            if(this.sliderJoint!= null)
            {
                JointMotor2D m_sMotor = this.sliderJoint.motor;
                m_sMotor.motorSpeed = 0;
                this.sliderJoint.motor = m_sMotor;
            }
        }

    }

    #region used for change jointSpeed from other sources
    /// <summary>
    /// 设置自身hingJoint的扭力大小
    /// </summary>
    /// <param name="value"></param>
    public void setHingeJointMotor(float value)
    {
        if(this.hingJoint == null)
        {
            return;
        }
        JointMotor2D m_hMotor = this.hingJoint.motor;
        m_hMotor.maxMotorTorque = value;
        this.hingJoint.motor = m_hMotor;
    }
    /// <summary>
    /// 设置自身的sliderJoint的扭力大小（伸缩）
    /// </summary>
    /// <param name="value"></param>
    public void setSliderJointMotor(float value)
    {
        if(this.sliderJoint == null)
        {
            return;
        }
        JointMotor2D m_sMotor = this.sliderJoint.motor;
        m_sMotor.maxMotorTorque = value;
        this.sliderJoint.motor = m_sMotor;
    }
    /// <summary>
    /// 设置innerBody.sliderJoint的最大伸缩距离值
    /// </summary>
    /// <param name="value"></param>
    public void setSliderJointMaxLimit(float value)
    {
        if (this.sliderJoint == null)
        {
            return;
        }
        JointTranslationLimits2D limit = this.sliderJoint.limits;
        limit.max = value;
        this.sliderJoint.limits = limit;
    }
    #endregion
    
    public void SetInput(Vector2 input)
    {
        this.lastInput = this.mInput;
        this.mInput = Vector3.forward * input.y + Vector3.right * input.x;
    }

    /// <summary>
    /// 设置缩放
    /// </summary>
    /// <param name="scale"></param>
    public void SetScale(float scale)
    {
        // Killing the running tween leaves only one tween writing currentScale. The new one eases
        // to the target over one second and applies each step through UpdateScale.
        this.targetScale  = scale;
        if(this.scaleTween != null)
        {
            this.scaleTween.Kill();
        }
        this.scaleTween = DOTween.To(
            ()=>currentScale, 
            x=>currentScale = x, 
            targetScale,1).SetAutoKill();
        this.scaleTween.OnUpdate(UpdateScale);
    }

    /// <summary>
    /// Every value is its base times currentScale, so repeated updates do not compound; a scale of
    /// 2 doubles mass, torques and the slider limit.
    /// </summary>
    public virtual void UpdateScale()
    {
        // 缩放同时影响质量和输出功率
        if(weapon)
        {
            this.weapon.mass = currentScale * baseWeaponMass;
        }
        this.mRb.mass = currentScale * baseMass;
        this.setHingeJointMotor(baseHingeJointMotor * currentScale);
        this.setSliderJointMotor(baseSliderJointMotor * currentScale);
        this.setSliderJointMaxLimit(baseSliderJointMaxLimit * currentScale);
        // Weapon Flip
        var isLeft = transform.localScale.x<0;
        // Keeps the facing sign on x while all three axes take currentScale.
        transform.localScale = currentScale * new Vector3(isLeft?-1:1,1,1) ;
    }

    #region Get Handler
    /// <summary>
    /// Returns the joint angle minus the target, wrapped to -180..180. Joint 10 and target 350 give
    /// 10-350-180 = -520, which wraps to 200, and 200 minus 180 gives 20.
    /// </summary>
    public float getMotorSpeed(float jointAngle, float targetAngle)
    {
        // 角度转化至0~360
        float dangle = this.getFixedAngle(jointAngle);
        float tangle = this.getFixedAngle(targetAngle);
        // +0~-360
        float destAngle = dangle - tangle - 180f;
        destAngle = -180 + this.getFixedAngle(destAngle);
        return destAngle;
    }

    /// <summary>
    /// Wraps by whole turns; exactly 360 stays 360 because only values above it are reduced.
    /// </summary>
    public float getFixedAngle(float angle)
    {
        while (angle > 360)
        {
            angle -= 360;
        }
        while (angle < 0)
        {
            angle += 360;
        }
        return angle;
    }

    public bool findPlayer()
    {
        // Unity's destroyed-object check: a destroyed component compares equal to null and is
        // skipped.
        if(this == null)
        {
            return false;
        }
        GameObject[] p = GameObject.FindGameObjectsWithTag("Player");
        if(p==null || p.Length == 0)
        {
            return false;
        }
        var minDis = float.MaxValue;
        // Picks the nearest Player-tagged object other than this one. If none qualifies, the
        // previous targetPlayer is kept and decides the result.
        foreach(var goPlayer in p)
        {
            if(!goPlayer.gameObject.Equals(this.gameObject))
            {
                var dis = Vector3.Distance(this.transform.position, goPlayer.transform.position);
                if(dis < minDis)
                {
                    targetPlayer = goPlayer;
                    minDis = dis;
                }            
            }
        }
        return targetPlayer != null;
    }
    #endregion
}
