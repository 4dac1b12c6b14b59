namespace Common
{
    /// <summary>
    /// A view of a simulation object: one handler per event the model raises, each named by the
    /// ViewEventArgs constant it answers (the events reach it as messages of that name).
    /// </summary>
    public interface ViewInterface
    {
        void OnViewStart(ViewEventArgs args);
        void OnViewIdle(ViewEventArgs args);
        void OnViewWalk(ViewEventArgs args);
        void OnViewCharge(ViewEventArgs args);
        void OnViewAttack(ViewEventArgs args);
        void OnViewDamaged(ViewEventArgs args);
        void OnViewDeploy(ViewEventArgs args);
        void OnViewAttackIdle(ViewEventArgs args);
        void OnViewTeleport(ViewEventArgs args);
        void OnViewDestroyed(ViewEventArgs args);
        void OnViewStunnedBegin(ViewEventArgs args);
        void OnViewStunnedEnd(ViewEventArgs args);
        void OnViewShovedBegin(ViewEventArgs args);
        void OnViewShovedEnd(ViewEventArgs args);
        void OnViewProjectile(ViewEventArgs args);
        void OnViewRideEnd(ViewEventArgs args);
        void OnViewEvadeBegin(ViewEventArgs args);
        void OnViewEvadeEnd(ViewEventArgs args);
        void OnViewBonusActivate(ViewEventArgs args);
        void OnViewSpawnedFrom(ViewEventArgs args);
        void OnViewProjectileAborted(ViewEventArgs args);
    }
}
