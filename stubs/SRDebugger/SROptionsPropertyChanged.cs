// Stand-in for SROptionsPropertyChanged (SRDebugger, Stompy Robot): the event an options object raises when one of its values changes.
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
