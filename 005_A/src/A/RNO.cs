/*
 * Forwards start, stop and status queries to a handler object and gates each update on that
 * handler's AC result.
 */
namespace A
{
   internal abstract class RNO : XNO
   {
      private CNO _handler;

      internal RNO( VIO owner, XBO context ) : base( owner, context )
      {
      }

      internal void Start()
      {
         _handler.XC();
      }

      internal bool IsActive()
      {
         return _handler.EC();
      }

      internal bool IsDone()
      {
         return _handler.LC();
      }

      internal void Stop()
      {
         _handler.ZC();
      }

      internal void Update()
      {
         // OnUpdate runs before the inherited UX, and both are skipped when AC returns false.
         if ( _handler.AC() )
         {
            OnUpdate();
            UX();
         }
      }

      internal abstract void OnUpdate();
   }
}
