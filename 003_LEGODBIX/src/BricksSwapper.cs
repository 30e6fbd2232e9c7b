/*
 * Turns a bag model's placeholder meshes into loose copies of the real model bricks that belong to
 * one bag. Awake registers this object and the bag's scene objects on the shared BrickBagData and
 * collects every MeshRenderer object under it as a slot. Setup must supply the model's brick map
 * before SetupBricks can pick anything. SetupBricks hides the slots and copies the chosen bricks
 * into the slots' places, each with a BrickJiggler. The bag's ActualExplosionStartedEvent later
 * switches those jigglers to physics.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX
{
    public class BricksSwapper : MonoBehaviour
    {
        [SerializeField] private int maxBricksInBags = 100;
        [SerializeField] private BrickBagData brickBagData;
        [SerializeField] private GameObject bagOpenInstance;
        [SerializeField] private GameObject plasticBagObject;
        [SerializeField] private GameObject bagOpenFxObject;
        [SerializeField] public SkinnedMeshRenderer bagRenderer;
        [SerializeField] private BrickJigglerData brickJigglerData;
        [SerializeField] private BoxCollider bagBoxCollider;


        /// <summary>
        /// Placeholder slots found by FindBricks in depth-first order, root included; copies take
        /// their pose and parent from them.
        /// </summary>
        private readonly List<GameObject> _bricksList = new List<GameObject>();
        /// <summary>
        /// Jigglers from the last SetupBricks; cleared when the explosion starts or a new setup
        /// begins.
        /// </summary>
        private List<BrickJiggler> _jiggleBricks = new List<BrickJiggler>();

        /// <summary>
        /// Starts empty, so SetupBricks selects nothing until Setup hands over a map.
        /// </summary>
        private Dictionary<Brick, SceneBrick> _brickMap = new Dictionary<Brick, SceneBrick>();

        private BrickBag _brickBag;

        private void Awake()
        {
            // Other code reaching brickBagData finds this swapper and the bag objects here;
            // OnDestroy clears three of these references.
            brickBagData.bricksSwapper = this;
            brickBagData.bagOpenInstance = bagOpenInstance;
            brickBagData.bagRenderer = bagRenderer;
            brickBagData.plasticBagObject = plasticBagObject;
            brickBagData.bagOpenFx = bagOpenFxObject;

            FindBricks(gameObject);
        }

        public void Setup(PathInfo pathinfo)
        {
            _brickMap = pathinfo.BricksMap;
        }

        public void SetBrickBag(BrickBag brickBag)
        {
            _brickBag = brickBag;
            _brickBag.ActualExplosionStartedEvent += OnExplodeBagStartedEvent;
        }

        private void OnExplodeBagStartedEvent()
        {
            for (int i = 0; i < _jiggleBricks.Count; i++)
            {
                // Jigglers whose object was destroyed, such as hidden oversized bricks, test false
                // under Unity's object check and are skipped.
                if (_jiggleBricks[i])
                    _jiggleBricks[i].EnablePhysics();
            }
            // Cleared so a repeated event does not launch the same bricks again.
            _jiggleBricks.Clear();
        }

        private void OnDestroy()
        {
            brickBagData.bricksSwapper = null;
            brickBagData.bagOpenInstance = null;
            brickBagData.bagRenderer = null;
        }

        private void FindBricks(GameObject go)
        {
            // Any object with a MeshRenderer counts as a slot, including the root itself.
            if (go.GetComponent<MeshRenderer>() != null)
                _bricksList.Add(go);

            for (int i = 0; i < go.transform.childCount; i++)
            {
                FindBricks(go.transform.GetChild(i).gameObject);
            }
        }

        public void SetupBricks(uint bagNumber)
        {
            foreach (GameObject brick in _bricksList)
            {
                brick.SetActive(false);
            }

            // With bricks in bags disabled by config, the slots stay hidden and no copies are
            // made.
            if (DbixApplication.Instance.DbixAppConfig.DisableBricksInBags)
                return;

            // Find bricks in the model that are in the bag we need to explode.
            List<GameObject> targetBricks = new List<GameObject>();
            foreach (var kvp in _brickMap)
            {
                // Only non-sticker bricks whose scene brick sits in the bag with this number are
                // used.
                if (!kvp.Key.IsStickerBrick() && kvp.Value.Bag != null && kvp.Value.Bag.Number == bagNumber)
                {
                    targetBricks.Add(kvp.Value.gameObject);
                }
            }

            // Group the bricks in different lists separated by color.
            Dictionary<Color, List<GameObject>> colors = new Dictionary<Color, List<GameObject>>();
            for (int i = 0; i < targetBricks.Count; i++)
            {
                // The grouping key is the first child renderer's shared material colour, compared
                // exactly; bricks without a renderer are dropped.
                Renderer renderer = targetBricks[i].GetComponentInChildren<Renderer>();
                if (renderer)
                {
                    Color color = renderer.sharedMaterial.color;
                    if (!colors.ContainsKey(color))
                    {
                        colors.Add(color, new List<GameObject>());
                    }

                    colors[color].Add(targetBricks[i]);
                }
            }

            // Create a single list of bricks alternating between colors
            Color colorToSelect = colors.Count > 0 ? colors.First().Key : default(Color);
            List<GameObject> sortedBricks = new List<GameObject>(targetBricks.Count);
            while (colors.Count > 0)
            {
                // Select the color of the smallest list
                foreach (KeyValuePair<Color, List<GameObject>> keyValuePair in colors)
                {
                    // Picks the smallest remaining group, keeping the earlier one on ties;
                    // repeated each round, this orders groups by ascending size, e.g. red 5, blue
                    // 2, white 9 gives blue, red, white.
                    if (keyValuePair.Value.Count < colors[colorToSelect].Count)
                    {
                        colorToSelect = keyValuePair.Key;
                    }
                }

                // Append all bricks of that color to th sorted list and remove the color
                sortedBricks.AddRange(colors[colorToSelect]);
                colors.Remove(colorToSelect);

                // Continue with the next color
                if (colors.Count > 0)
                {
                    colorToSelect = colors.First().Key;
                }
            }

            // The cap keeps the first maxBricksInBags entries, so with more bricks than that the
            // tail of the largest colour groups is cut.
            int loosebrickCount = Mathf.Min(sortedBricks.Count, maxBricksInBags);
            List<GameObject> selectedBricks = sortedBricks.GetRange(0, loosebrickCount);

            // Replace the preexisting bricks in the bags with the selection.
            _jiggleBricks.Clear();
            for (int i = 0; i < loosebrickCount; i++)
            {
                // Slots are reused round-robin when there are more copies than slots; e.g. 3 slots
                // and 7 copies use slots 0,1,2,0,1,2,0.
                var looseBrickTransform = _bricksList[i % _bricksList.Count].transform;
                var looseBrick = Object.Instantiate(selectedBricks[i], looseBrickTransform.position, looseBrickTransform.rotation, looseBrickTransform.parent);

                // Zeroes the first child's local offset so the mesh sits on the copy's root
                // position.
                looseBrick.transform.GetChild(0).transform.localPosition = Vector3.zero;

                var brickJiggler = looseBrick.AddComponent<BrickJiggler>();
                brickJiggler.brickJigglerData = brickJigglerData;
                brickJiggler.BagBoxCollider = bagBoxCollider;
                _jiggleBricks.Add(brickJiggler);
                Object.Destroy(looseBrick.GetComponentInChildren<SceneBrick>());
                // Activation lets the jiggler's Start run, which positions the copy inside
                // bagBoxCollider.
                looseBrick.SetActive(true);
            }
        }
    }
}
