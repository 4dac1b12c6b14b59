/*
 * Base for per-object behaviour: Update runs each tick, GetState/SetState snapshot it, and Start,
 * PostLoad and OnAdded are optional hooks.
 */
using Messages;

namespace Common
{
    public abstract class Component
    {
        public abstract void Update(float deltaTime);
        public abstract void SetState(GameObjectState state);
        public abstract void GetState(GameObjectState state);
        
        public virtual void Start() {}
        public virtual void PostLoad() {}
        public virtual void OnAdded() {}
    }
}
