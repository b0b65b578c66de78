/*
 * Concrete viMessageQueue created by viQueueUtils when a queue name is first used.
 */
namespace bradato.iotasks
{
  internal class viSimpleMessageQueue : viMessageQueue
  {
    internal viSimpleMessageQueue()
    {

    }

  }
}
