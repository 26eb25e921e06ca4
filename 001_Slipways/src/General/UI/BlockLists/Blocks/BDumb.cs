/*
 * Spawns a named prefab with no behavior of its own and adds it to the list. The optional
 * "reference" option becomes its ReferenceId, so it can be found later.
 */
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.UI.BlockLists;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkDumb : MonoBehaviour, IFindableComponent
    {
        public object ReferenceId { get; set; }
    }

    public class BDumb : IUIBlock
    {
        private string _prefab;
        private BlockOptions _options;

        public string Prefab => _prefab;

        public BDumb(string prefab, params object[] options)
        {
            _prefab = prefab;
            _options = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            var blk = Block.SpawnUI<BlkDumb>(_prefab);
            _options.IfSet<object>("reference", r => { blk.ReferenceId = r; });
            list.Add(this, blk);
        }
    }
}
