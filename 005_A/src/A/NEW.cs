/*
 * Abstract handle that passes its use calls to a private state field and lets subclasses react to
 * release through OnReleased.
 */
namespace A{internal abstract class ReleasableHandleBase:NNY{private BNY state;internal abstract void OnReleased();internal ReleasableHandleBase(UOY owner,LEY context)
:base(owner,context){}internal void BeginUse(){state.VP();}internal bool TryBeginUse(){return state.OP();}internal bool IsActive(){return state.JP();}
/// <summary>
/// Release calls OnReleased only when state.KP returns true; otherwise it does nothing.
/// </summary>
internal void EndUse(){state.XP();}internal void Release(){if(state.KP()){OnReleased();}}}}
