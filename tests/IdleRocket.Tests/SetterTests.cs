/*
 * Exercises the game's Data Bind setters and UI animations against a stepped engine loop. Each
 * test puts a small context on a ContextHolder and builds an inactive child that carries the
 * setter and whatever the setter drives. Build then activates the child and runs one frame, after
 * which the test changes the bound property and checks the target component. Further frames run
 * only where a setter works frame by frame. xUnit creates a new instance of the class for each
 * test, so the constructor clears EngineLoop before every test, and tests that need game data call
 * TestGame.Start first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static IdleRocket.RocketVisualComponentContext;

namespace IdleRocket.Tests
{
    /// <summary>
    /// Setters and animations through their Data Bind binding: a holder with a small context, a child
    /// with the setter and its target, a frame, then a change of the bound property.
    /// </summary>
    public class SetterTests
    {
        /// <summary>
        /// Minimal context with one Property reached by the path "Value", which is the default of
        /// Bound(). Several tests assert right after assigning Value with no frame in between, so
        /// bound setters see the change during the assignment itself.
        /// </summary>
        public class ValueContext<T> : Context
        {
            private readonly Property<T> valueProperty = new Property<T>();

            public T Value
            {
                get { return this.valueProperty.Value; }
                set { this.valueProperty.Value = value; }
            }
        }

        /// <summary>
        /// A nested layout group: counts the re-enables that make it recalculate.
        /// </summary>
        public class ProbeLayoutGroup : LayoutGroup
        {
            /// <summary>
            /// Incremented on every OnEnable; the base OnEnable is not called, so the group only
            /// records the count.
            /// </summary>
            public int Enables;

            protected override void OnEnable()
            {
                this.Enables++;
            }
        }

        public SetterTests()
        {
            EngineLoop.Clear();
        }

        /// <summary>
        /// Binds to a path on the nearest ContextHolder. The default "Value" matches ValueContext;
        /// other tests pass a property of a real context, such as "TooltipDisplayed".
        /// </summary>
        private static DataBinding Bound(string path = "Value")
        {
            return new DataBinding { Path = path };
        }

        /// <summary>
        /// A holder with the context and, under it, a child built while inactive, so the setters'
        /// bindings are set before their Awake; then one frame.
        /// </summary>
        private static GameObject Build(object context, Action<GameObject> build, Transform parent = null)
        {
            var holder = new GameObject("Holder");
            // A null parent keeps the holder at the scene root; the float handler test passes its
            // structure root instead.
            holder.transform.parent = parent;
            holder.AddComponent<ContextHolder>().Context = context;
            var child = new GameObject("Setter");
            child.SetActive(false);
            child.transform.parent = holder.transform;
            build(child);
            child.SetActive(true);
            // This one frame lets setters that act in Update or Start apply the initial value, and
            // the first assertions of each test rely on it.
            EngineLoop.Frame(TestGame.FrameTime);
            return child;
        }

        /// <summary>
        /// Advances the loop by count frames of TestGame.FrameTime; a count of 0 runs none.
        /// </summary>
        private static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                EngineLoop.Frame(TestGame.FrameTime);
            }
        }

        [Fact]
        public void ColorSettersShowNormalOrFailColor()
        {
            // Starting false makes the first assertions show each fail color: the text setter's
            // fail color keeps its default, while the image's is set to red.
            var context = new ValueContext<bool> { Value = false };
            var text = Build(context, go =>
            {
                go.AddComponent<TextMeshProUGUI>();
                go.AddComponent<TextColorSetter>().Data = Bound();
                go.GetComponent<TextColorSetter>().normalColor = Color.green;
            }).GetComponent<TextMeshProUGUI>();
            var image = Build(context, go =>
            {
                go.AddComponent<Image>();
                var setter = go.AddComponent<ImageColorSetter>();
                setter.Data = Bound();
                setter.NormalColor = Color.white;
                setter.FailColor = Color.red;
            }).GetComponent<Image>();
            Assert.Equal(new Color(1f, 0x40 / 255f, 0x40 / 255f, 1f), text.color);
            Assert.Equal(Color.red, image.color);

            // No frame follows, because both setters react to the property change itself.
            context.Value = true;
            Assert.Equal(Color.green, text.color);
            Assert.Equal(Color.white, image.color);
        }

        [Fact]
        public void HueAndSaturationSettersDriveTheMaterial()
        {
            // One double drives both setters, and each writes it as a float to its own material
            // property, _Hue or _Saturation.
            var context = new ValueContext<double> { Value = 0.25 };
            var hue = Build(context, go =>
            {
                // Each image gets its own material so that the two setters' writes can be checked
                // separately.
                go.AddComponent<Image>().material = new Material();
                go.AddComponent<ColorHueSetter>().Data = Bound();
            }).GetComponent<Image>().material;
            var saturation = Build(context, go =>
            {
                go.AddComponent<Image>().material = new Material();
                go.AddComponent<ColorSaturationSetter>().Data = Bound();
            }).GetComponent<Image>().material;
            Assert.Equal(0.25f, hue.GetFloat("_Hue"));
            Assert.Equal(0.25f, saturation.GetFloat("_Saturation"));

            context.Value = 0.75;
            Assert.Equal(0.75f, hue.GetFloat("_Hue"));
            Assert.Equal(0.75f, saturation.GetFloat("_Saturation"));
        }

        [Fact]
        public void ScaleSettersScaleAndPopEndsAtOne()
        {
            var context = new ValueContext<float> { Value = 2f };
            var scaled = Build(context, go =>
            {
                var setter = go.AddComponent<ScaleSetter>();
                setter.Data = Bound();
                setter.TargetTransform = go.transform;
            }).transform;
            Assert.Equal(new Vector3(2, 2, 2), scaled.localScale);
            context.Value = 0.5f;
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), scaled.localScale);

            var pop = new ValueContext<bool>();
            var popped = Build(pop, go =>
            {
                // A starting scale of 0.3 shows that the pop does not run while the value is
                // false, the default of a new ValueContext<bool>.
                go.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                go.AddComponent<PopAnimationSetter>().Data = Bound();
            }).transform;
            Assert.Equal(new Vector3(0.3f, 0.3f, 0.3f), popped.localScale);
            pop.Value = true;
            // A single frame of TestGame.FrameTime is enough for the pop to end at a scale of
            // exactly one.
            Frames(1);
            Assert.Equal(Vector3.one, popped.localScale);
        }

        [Fact]
        public void SpriteSetterHidesImageWithoutSpriteAndRestoresAlpha()
        {
            var context = new ValueContext<Sprite>();
            var image = Build(context, go =>
            {
                // Alpha 0.8 is the value the setter must restore once a sprite arrives.
                go.AddComponent<Image>().color = new Color(1, 1, 1, 0.8f);
                go.AddComponent<ImageSpriteSetter>().Data = Bound();
            }).GetComponent<Image>();
            // The context's Sprite starts null, so the setter hides the image by setting its alpha
            // to zero.
            Assert.Null(image.sprite);
            Assert.Equal(0f, image.color.a);

            var sprite = new Sprite();
            context.Value = sprite;
            Assert.Same(sprite, image.sprite);
            Assert.Equal(0.8f, image.color.a);
        }

        [Fact]
        public void TextSetterTypesFormattedMoneyAndClears()
        {
            var context = new ValueContext<double> { Value = 1500 };
            var text = Build(context, go =>
            {
                // The formatter reads the number from the context. The text setter takes its
                // string from the formatter through a Provider binding rather than from a path.
                var formatter = go.AddComponent<MoneyStringFormatter>();
                formatter.Number = Bound();
                go.AddComponent<TextMeshProUGUI>();
                var setter = go.AddComponent<TextMeshProTextSetter>();
                setter.Data = new DataBinding { Type = DataBindingType.Provider, Provider = formatter };
                // With 0.1 s per character the text types out, yet the assertions after a single
                // frame expect the whole string.
                setter.SecondsPerCharacter = 0.1f;
            }).GetComponent<TextMeshProUGUI>();
            Frames(1);
            Assert.Equal("1,500", text.text);

            context.Value = 2500000;
            Frames(1);
            Assert.Equal("2.5M", text.text);

            var words = new ValueContext<string> { Value = "Hi" };
            var typed = Build(words, go =>
            {
                go.AddComponent<TextMeshProUGUI>();
                var setter = go.AddComponent<TextMeshProTextSetter>();
                setter.Data = Bound();
                setter.SecondsPerCharacter = 0.1f;
            }).GetComponent<TextMeshProUGUI>();
            Frames(1);
            Assert.Equal("Hi", typed.text);
            // An empty value clears the typed text.
            words.Value = string.Empty;
            Frames(1);
            Assert.Equal(string.Empty, typed.text);
        }

        [Fact]
        public void PositionSettersStackPartsAndSetHeight()
        {
            // Template part whose AspectImage sprite has a 100 by 200 texture, so each part keeps
            // a 1:2 width to height ratio, as the 40 by 80 size checked below shows.
            var prefab = new GameObject("Part");
            prefab.AddComponent<AspectImage>().sprite = new Sprite { texture = new Texture2D(100, 200) };
            var parts = new Collection<string> { "Cap", "Tank" };
            var stack = Build(new ValueContext<Collection<string>> { Value = parts }, go =>
            {
                var setter = go.AddComponent<RocketComponentPositionSetter>();
                setter.Data = Bound();
                setter.Prefab = prefab;
            }).transform;
            Frames(1);
            Assert.Equal(2, stack.childCount);
            // With two parts, the first listed sits on top at y 80 and the last at y 0, so each
            // part above rises by one part height of 80.
            Assert.Equal(80f, stack.GetChild(0).localPosition.y);
            Assert.Equal(0f, stack.GetChild(1).localPosition.y);
            Assert.Equal(new Vector2(40, 80), ((RectTransform)stack.GetChild(1)).sizeDelta);

            // Adding to the bound Collection re-lays the stack on the next frame: the new third
            // part takes y 0 and the earlier ones move up to 160 and 80.
            parts.Add("Engine");
            Frames(1);
            Assert.Equal(new[] { 160f, 80f, 0f }, Enumerable.Range(0, 3).Select(i => stack.GetChild(i).localPosition.y));

            var height = new ValueContext<double> { Value = 300 };
            var area = (RectTransform)Build(height, go =>
            {
                ((RectTransform)go.transform).sizeDelta = new Vector2(50, 10);
                // Only the height follows the value; the width of 50 set beforehand stays.
                go.AddComponent<FlightAreaHeightSetter>().Data = Bound();
            }).transform;
            Assert.Equal(new Vector2(50, 300), area.sizeDelta);
            // The double 120.5 lands in sizeDelta.y as a float.
            height.Value = 120.5;
            Assert.Equal(new Vector2(50, 120.5f), area.sizeDelta);
        }

        [Fact]
        public void LayoutRebuilderReenablesNestedGroupsOnTrue()
        {
            var context = new ValueContext<bool> { Value = true };
            var setter = Build(context, go =>
            {
                go.AddComponent<TriggerLayoutGroupRebuilder>().Data = Bound();
                var nested = new GameObject("Nested");
                nested.transform.parent = go.transform;
                nested.AddComponent<ProbeLayoutGroup>();
            });
            var probe = setter.GetComponentInChildren<ProbeLayoutGroup>();
            Frames(3);
            // The first true and the re-enable that follows rebuild, as its first two true values.
            Assert.Equal(3, probe.Enables);
            // The re-enables happen on the nested group, and the setter's own object stays active
            // throughout.
            Assert.True(setter.activeInHierarchy);

            // A false value neither rebuilds nor disables anything, so the count stays at 3 over
            // two frames.
            context.Value = false;
            Frames(2);
            Assert.Equal(3, probe.Enables);
            // Going back to true adds only one enable; the extra rebuild seen at the start belongs
            // to the first true values.
            context.Value = true;
            Frames(3);
            Assert.Equal(4, probe.Enables);
        }

        [Fact]
        public void ColorFadingFadesIconChildrenAndWhatIsBelowThemOnly()
        {
            var context = new ValueContext<bool> { Value = true };
            Image other = null, icon = null, below = null, sibling = null;
            Build(context, go =>
            {
                go.AddComponent<Image>();
                go.AddComponent<ColorFading>().Data = Bound();
                // Local builder. Each child gets its own ContextHolder, so the fading sees a
                // different context on each branch. Each image starts red, so a change to white is
                // visible.
                Image Child(Transform parent, object childContext)
                {
                    var child = new GameObject("Child");
                    child.transform.parent = parent;
                    child.AddComponent<ContextHolder>().Context = childContext;
                    var image = child.AddComponent<Image>();
                    image.color = Color.red;
                    return image;
                }
                // A child with another kind of context, one with a shown icon (and a plain child
                // below it), then a sibling without an icon.
                other = Child(go.transform, new ValueContext<int>());
                icon = Child(go.transform, new ResourceContext("Money"));
                // The child below the icon has a null context, yet it still fades because its
                // parent carries a shown icon.
                below = Child(icon.transform, null);
                sibling = Child(go.transform, new ResourceContext());
            });
            Assert.Equal(Color.white, icon.color);
            Assert.Equal(Color.white, below.color);
            Assert.Equal(Color.red, other.color);
            Assert.Equal(Color.red, sibling.color);
        }

        [Fact]
        public void ClickTextKeepsTheResourcesItShows()
        {
            // One resource entry. After the click it must have moved into the context shown by the
            // pooled text, leaving the bound list empty.
            var list = new ResourceListContext();
            list.Add(new ResourceContext("Money", string.Empty, 5));
            var pool = new GameObject("Pool").AddComponent<TextPool>();
            // The template needs a ContextHolder because the pooled copy receives the shown list
            // as its context.
            pool.Template = new GameObject("Text", typeof(ContextHolder));
            var button = Build(new ValueContext<ResourceListContext> { Value = list }, go =>
            {
                var animator = go.AddComponent<OnButtonClickedTextAnimationWithTargetRocketStat>();
                animator.Data = Bound();
                animator.Button = go.AddComponent<Button>();
                animator.poolHolder = pool.gameObject;
            }).GetComponent<Button>();

            // Invoking onClick calls the animator as a real click would, with no frame run.
            button.onClick.Invoke();
            // The first pooled child holds the list the text shows, a ResourceListContext distinct
            // from the bound one.
            var shown = (ResourceListContext)pool.transform.GetChild(0).GetComponent<ContextHolder>().Context;
            Assert.Empty(list.ResourceContexts);
            Assert.Equal("Money", Assert.Single(shown.ResourceContexts).Icon);
        }

        [Fact]
        public void ItemTooltipSetInAdvanceStaysOnScreen()
        {
            TestGame.Start();
            // Positions are in screen units scaled by the canvas scale factor. The middle of the
            // 1000 by 2000 canvas is therefore 500 and 1000 times that factor.
            var scale = DpCanvasScaler.CurrentScaleFactor;
            var canvas = new GameObject("Canvas");
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1000, 2000);
            var tooltip = new GameObject("ItemTooltip").transform;
            tooltip.parent = canvas.transform;
            ((RectTransform)tooltip).sizeDelta = new Vector2(200, 100);
            var middle = new Vector3(500 * scale, 1000 * scale);
            // The getter sits beside the holder of its item, as in the item's prefab.
            var shopItem = (ItemShopItemContext)TestGame.Show("ItemShop.TimeWarpPage.Items.0");
            var item = new GameObject("Item");
            // The item stays inactive while its holder and getter are set up, so the binding is
            // ready before activation, as Build does.
            item.SetActive(false);
            item.transform.parent = canvas.transform;
            item.transform.position = middle;
            item.AddComponent<ContextHolder>().Context = shopItem;
            var getter = item.AddComponent<ItemPositionGetter>();
            getter.Data = Bound("TooltipDisplayed");
            getter.Tooltip = tooltip;
            item.SetActive(true);
            // The frame runs before TooltipDisplayed is set, so the tooltip must be placed by the
            // property change alone. A 200 by 100 tooltip fits at the middle, so staying on screen
            // leaves it exactly at the item's position.
            Frames(1);
            shopItem.TooltipDisplayed = true;
            Assert.Equal(middle, tooltip.position);
        }

        [Fact]
        public void FloatHandlerBobsPartsOfTheActiveComponent()
        {
            TestGame.Start();
            // A StructureContext over the first structure's model, with its last argument false as
            // it stands.
            var structure = new StructureContext(TestGame.Root, TestGame.Root.AllStructures[0].Model, false);
            var root = new GameObject("Structure");
            root.AddComponent<ContextHolder>().Context = structure;
            var handlers = new GameObject("Handlers");
            handlers.transform.parent = root.transform;
            var layout = new GameObject("LayoutImage");
            layout.transform.parent = root.transform;
            // The layout image sits at 100, 200 in the root. Part offsets are added to that
            // position after being multiplied by the canvas scale factor.
            layout.transform.localPosition = new Vector3(100, 200);
            var prefab = new GameObject("Part");
            prefab.AddComponent<AspectImage>().sprite = new Sprite();

            // The floating part has the Float effect tied to the Fuel state, so it moves only
            // while Fuel is the structure's active component. The resting part has no effect.
            var floating = new ComponentVisualsDefinition.SubPart { Image = "Fin", Effect = "Float", State = "Fuel" };
            var resting = new ComponentVisualsDefinition.SubPart { Image = "Cap" };
            var partList = new Collection<ComponentPartContext>
            {
                new ComponentPartContext(floating, new Vector3(10, 20, 1)),
                new ComponentPartContext(resting, new Vector3(-10, 30, 0))
            };
            var placed = Build(new ValueContext<Collection<ComponentPartContext>> { Value = partList }, go =>
            {
                var setter = go.AddComponent<RocketPartPositionSetter>();
                setter.Data = Bound();
                setter.Prefab = prefab;
                setter.LayoutImage = layout.AddComponent<AspectImage>();
                // Reflection fills every public field of an effect-handler type with a matching
                // component on the Handlers object.
                foreach (var field in typeof(RocketPartPositionSetter).GetFields().Where(f => typeof(RocketPartEffectHandler).IsAssignableFrom(f.FieldType)))
                {
                    field.SetValue(setter, handlers.AddComponent(field.FieldType));
                }
                // The drilling sprite handler gets a one-element frame array before the child is
                // activated.
                setter.RocketDrillingSpriteAnimEffectHandler.Frames = new Sprite[1];
            }, root.transform).transform;
            Frames(1);
            var scale = DpCanvasScaler.CurrentScaleFactor;
            // Sorted by z: the resting part (z 0) first.
            var cap = placed.GetChild(0);
            var fin = placed.GetChild(1);
            // Rest position of the fin: the layout position plus its 10, 20 offset times the
            // scale. The expected z is 0 even though the part's z is 1.
            var finRest = new Vector3(100 + 10 * scale, 200 + 20 * scale);
            Assert.Equal(new Vector3(100 - 10 * scale, 200 + 30 * scale), cap.position);
            Assert.Equal(finRest, fin.position);

            // Making Fuel active starts the bob. Over 30 frames the fin keeps its x and moves only
            // in y, staying within 4 units of rest with a spread above 3.
            structure.ActiveComponent = "Fuel";
            var offsets = new List<float>();
            for (var i = 0; i < 30; i++)
            {
                Frames(1);
                Assert.Equal(finRest.x, fin.position.x);
                offsets.Add(fin.position.y - finRest.y);
            }
            Assert.All(offsets, dy => Assert.InRange(dy, -4.001f, 4.001f));
            Assert.True(offsets.Max() - offsets.Min() > 3f);
            // The resting cap has no effect and stays where it was.
            Assert.Equal(new Vector3(100 - 10 * scale, 200 + 30 * scale), cap.position);

            // Clearing the active component returns the fin exactly to its rest position after one
            // frame.
            structure.ActiveComponent = null;
            Frames(1);
            Assert.Equal(finRest, fin.position);
        }
    }
}
