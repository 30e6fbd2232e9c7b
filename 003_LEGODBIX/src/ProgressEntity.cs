/*
 * An Entity that only waits one frame when processed and reports progress as RequestOperator's
 * normalized progress over its entities array.
 */
namespace LEGO.DBIX
{
    using System.Collections;
    using UnityEngine;
    using LEGO.ModelSDK;

    public class ProgressEntity : Entity
    {
        public Entity[] entities;

        public override IEnumerator Process(EntityResultHandler resultCallback)
        {
            yield return new WaitForEndOfFrame();
        }

        public override float Progress()
        {
            return RequestOperator.GetNormalizedEntityProgress(entities);
        }

        public override void UnloadResources()
        {
        }
    }
}
