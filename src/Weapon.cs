/*
 * Base for weapons owned by an entity: subclasses supply the charge, fire, hold, draw and upgrade
 * hooks, and the base drives them. While Firing is true, Update charges until the charge time is
 * reached, waits out the fire time, then calls Fire. When not firing, the charge drains and then
 * HoldFire runs. Upgrade pays resource costs and dispatches to one improvement hook.
 */
using Microsoft.Xna.Framework;

namespace Inject
{
    public abstract class Weapon
    {
        public static readonly int RESOURCESNUM;

        protected float m_fFireTime;
        protected float m_fChargeTime;
        protected float m_fScatter;
        protected float m_fDamage;
        protected float m_fSlowDownFactor;
        /// <summary>
        /// Cost per resource kind, sized to RESOURCESNUM entries.
        /// </summary>
        protected int[] m_aiResourceCosts;
        protected float m_fCharge;
        protected float m_fFire;
        protected bool m_bFiring;

        protected EntityManager m_entityMan;
        protected Entity m_owner;
                
        public abstract void Draw(GameTime gameTime);
        public abstract void ImproveFiringRate();
        public abstract void ImproveDamage();
        public abstract void ImproveSpecial();

        public abstract void Fire(GameTime gameTime);


        public abstract void HoldFire();

        public abstract void Charge(float fTime);

        public abstract void CleanUp();

        public Weapon(Core core, Entity owner, float fFireTime, float fChargeTime, float fScatter, float fDamage, float fSlowDownFactor)
        {
            m_fFireTime = fFireTime;
            m_fChargeTime = fChargeTime;
            m_fScatter = fScatter;
            m_fDamage = fDamage;
            m_fSlowDownFactor = fSlowDownFactor;
            m_owner = owner;
            m_bFiring = false;
            m_fFire = 0f;
            m_fCharge = 0f;
            m_entityMan = core.Game.EntityManager;
            m_aiResourceCosts = new int[RESOURCESNUM];
        }

        public void Update(GameTime gameTime)
        {
            float fTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_bFiring)
            {
                if (m_fCharge < m_fChargeTime)
                {
                    Charge(fTime);
                    m_fCharge += fTime;
                }
                else if (m_fFire < m_fFireTime)
                {
                    // Fire runs on the frame after m_fFire reaches m_fFireTime, and the counter
                    // then restarts, so shots are spaced by the fire time plus one frame. The
                    // charge is kept while firing continues.
                    m_fFire += fTime;
                }
                else
                {
                    Fire(gameTime);
                    m_fFire = 0.0f;
                }
            }
            else
            {
                if (m_fCharge > 0.0f)
                {
                    // Charge drains five times faster than it builds, so one second of charge
                    // drains in 0.2 s. HoldFire runs only once the charge is at or below zero.
                    m_fCharge -= fTime * 5f;
                    Charge(fTime);
                }
                else HoldFire();
            }


        }

        public bool Upgrade(int[] resources, UpgradeType type)
        {
            // Every cost is checked before anything is paid, so a failed upgrade leaves the
            // caller's array untouched. On success the array is reduced in place; it needs at
            // least RESOURCESNUM entries.
            for (int i = 0; i < RESOURCESNUM; i++)
                if (m_aiResourceCosts[i] > resources[i]) return false;
            for (int i = 0; i < RESOURCESNUM; i++)
                resources[i] -= m_aiResourceCosts[i];
            // An UpgradeType outside these cases still pays and returns true without improving
            // anything.
            switch (type)
            {
                case UpgradeType.Damage:
                    this.ImproveDamage();
                    break;
                case UpgradeType.FiringSpeed:
                    this.ImproveFiringRate();
                    break;
                case UpgradeType.Special:
                    this.ImproveSpecial();
                    break;
            }

            return true;
        }

        public bool Firing
        {
            get
            { return m_bFiring; }
            set
            {
                // Turning firing on adds the negated slow-down factor to the owner, and turning it
                // off adds it back. Setting the same value changes nothing, so the two calls pair
                // up.
                if (m_bFiring != value)
                {
                    if (m_bFiring)
                    {
                        m_owner.AddSlowDownFactor(m_fSlowDownFactor);
                    }
                    else
                    {
                        m_owner.AddSlowDownFactor(-m_fSlowDownFactor);
                    }
                }
                m_bFiring = value;
            }

        }
    }
}
