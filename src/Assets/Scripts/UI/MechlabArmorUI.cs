/*
 * Runs the mechlab armor panel. SetUp builds the per-location rows by cloning the torso and
 * single-slider templates. It then wires each slider's change delegate to PointsChanged with that
 * slider's armor location and restyles the sliders. Only after SetUp has run does assigning
 * labDiagram load a variant's armor totals and maxima into the sliders. PointsChanged moves points
 * between the variant's unassigned pool, stored under ArmorPointLocation.None, and one location,
 * clamping to that location's limits and to what the pool holds. The tonnage buttons step
 * armorTons by half a ton, and Update refreshes the tons, points and unassigned labels every
 * frame.
 */
using Mech3DotNet;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MechlabArmorUI : MonoBehaviour
{
    /// <summary>
    /// Backing field of labDiagram; its subject is the variant that every armor read and write goes
    /// to.
    /// </summary>
    private MainUI.MechlabLayoutDiagram     _labDiagram = null;
    public Text                             armorTonsLabel;
    public Text                             armorPointsLabel;
    public Text                             unassignedPoints;
    public RectTransform                    main;
    public RectTransform                    largeLabel;
    public RectTransform                    doubleLabel;
    public RectTransform                    partLabels;
    public RectTransform                    partSimple;
    public RectTransform                    partTorso;

    /// <summary>
    /// SetUp uses head, torsoLeft and torsoLeftB as already set; it takes the other sliders from
    /// the clones it creates.
    /// </summary>
    public NumericSlider                    head;

    public NumericSlider                    torsoLeft;
    public NumericSlider                    torsoCenter;
    public NumericSlider                    torsoRight;
    public NumericSlider                    torsoLeftB;
    public NumericSlider                    torsoCenterB;
    public NumericSlider                    torsoRightB;

    public NumericSlider                    armLeft;
    public NumericSlider                    armRight;
    public NumericSlider                    legLeft;
    public NumericSlider                    legRight;

    /// <summary>
    /// Max labels show each location's allowed points; rear torso locations have no max label.
    /// </summary>
    private Text                            headMax;

    private Text                            torsoLeftMax;
    private Text                            torsoCenterMax;
    private Text                            torsoRightMax;

    private Text                            armLeftMax;
    private Text                            armRightMax;

    private Text                            legLeftMax;
    private Text                            legRightMax;

    /// <summary>
    /// Set at the end of SetUp. It stops the rows from being built twice and keeps labDiagram from
    /// filling sliders that do not exist yet.
    /// </summary>
    private bool                            _began;
    public  MainUI.MechlabLayoutDiagram     labDiagram
    {
        get
        {
            return this._labDiagram;
        }
        set
        {
            // Reset our sliders and labels to the new meta.
            if (this._began && value != this._labDiagram && value != null)
            {
                if (this.head != null)
                {
                    // Totals are rounded up, so a stored 12.2 shows as 13; the max label text
                    // comes from the variant.
                    this.head.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.Head].total);
                    if (this.head.valueLabel != null)
                        this.head.valueLabel.text = this.head.numValueRaw.ToString();
                    this.headMax.text = value.subject.MaxAllowedArmorPoints(Critical.ArmorPointLocation.Head).ToString();
                }
               
                if (this.torsoCenter != null)
                {
                    this.torsoCenter.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.TorsoC].total);
                    if (this.torsoCenter.valueLabel != null)
                        this.torsoCenter.valueLabel.text = this.torsoCenter.numValueRaw.ToString();
                    this.torsoCenterMax.text = value.subject.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoC).ToString();
                }

                // Rear locations get only a value, since no max label is kept for them.
                if (this.torsoCenterB != null)
                {
                    this.torsoCenterB.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.TorsoC_B].total);
                    if (this.torsoCenterB.valueLabel != null)
                        this.torsoCenterB.valueLabel.text = this.torsoCenterB.numValueRaw.ToString();
                }
                
                if (this.torsoRight != null)
                {
                    this.torsoRight.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.TorsoR].total);
                    if (this.torsoRight.valueLabel != null)
                        this.torsoRight.valueLabel.text = this.torsoRight.numValueRaw.ToString();
                    this.torsoRightMax.text = value.subject.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoR).ToString();
                }

                if (this.torsoRightB != null)
                {
                    this.torsoRightB.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.TorsoR_B].total);
                    if (this.torsoRightB.valueLabel != null)
                        this.torsoRightB.valueLabel.text = this.torsoRightB.numValueRaw.ToString();
                }
               
                if (this.torsoLeft != null)
                {
                    this.torsoLeft.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.TorsoL].total);
                    if (this.torsoLeft.valueLabel != null)
                        this.torsoLeft.valueLabel.text = this.torsoLeft.numValueRaw.ToString();
                    this.torsoLeftMax.text = value.subject.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoL).ToString();
                }

                if (this.torsoLeftB != null)
                {
                    this.torsoLeftB.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.TorsoL_B].total);
                    if (this.torsoLeftB.valueLabel != null)
                        this.torsoLeftB.valueLabel.text = this.torsoLeftB.numValueRaw.ToString();
                }
                
                if (this.armRight != null)
                {
                    this.armRight.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.ArmR].total);
                    if (this.armRight.valueLabel != null)
                        this.armRight.valueLabel.text = this.armRight.numValueRaw.ToString();
                    this.armRightMax.text = value.subject.MaxAllowedArmorPoints(Critical.ArmorPointLocation.ArmR).ToString();
                }
                if (this.armLeft != null)
                {
                    this.armLeft.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.ArmL].total);
                    if (this.armLeft.valueLabel != null)
                        this.armLeft.valueLabel.text = this.armLeft.numValueRaw.ToString();
                    this.armLeftMax.text = value.subject.MaxAllowedArmorPoints(Critical.ArmorPointLocation.ArmL).ToString();
                }
                
                if (this.legLeft != null)
                {
                    this.legLeft.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.LegL].total);
                    if (this.legLeft.valueLabel != null)
                        this.legLeft.valueLabel.text = this.legLeft.numValueRaw.ToString();
                    this.legLeftMax.text = value.subject.MaxAllowedArmorPoints(Critical.ArmorPointLocation.LegL).ToString();
                }
                if (this.legRight != null)
                {
                    this.legRight.numValueRaw = Mathf.CeilToInt(value.subject.armor[Critical.ArmorPointLocation.LegR].total);
                    if (this.legRight.valueLabel != null)
                        this.legRight.valueLabel.text = this.legRight.numValueRaw.ToString();
                    this.legRightMax.text = value.subject.MaxAllowedArmorPoints(Critical.ArmorPointLocation.LegR).ToString();
                }
            }
            // The diagram is stored even when the sliders were not filled. A diagram assigned
            // before SetUp is kept, but its values reach the sliders only through a later change
            // of diagram or RefreshPointsSliders.
            this._labDiagram = value;
        }
    }
    
    private void Start()
    {
        this.SetUp();
    }

    /// <summary>
    /// Labels are rebuilt every frame, so changes made to the variant elsewhere appear without an
    /// explicit refresh call.
    /// </summary>
    private void Update()
    {
        this.UpdateArmorLabel();
    }

    public static MechlabArmorUI Create()
    {
        // Loads the prefab from Resources and calls SetUp at once, so labDiagram can be assigned
        // right after Create and before Start runs; Start's own call then does nothing.
        MechlabArmorUI newInst = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("UIPrefabs/Mechlab HTAL") as GameObject).GetComponent<MechlabArmorUI>();
        newInst.SetUp();
        return newInst;
    }

    public void SetUp()
    {
        // Runs once. Later calls, including the one from Start after Create, are skipped.
        if (!this._began)
        {
            // Fetch some stuffs.
            this.headMax  = Main.FindByName(this.partSimple, "Max").gameObject.GetComponent<Text>();
           
            // Now create a bunch of configs.
            this.torsoLeftMax = Main.FindByName(this.partTorso, "Max").gameObject.GetComponent<Text>();

            // Each clone copies the torso template under the same parent. Its Front and Rear
            // sliders and its Location and Max labels are found by name, and the copied Location
            // text is renamed.
            GameObject centerTorso = GameObject.Instantiate(this.partTorso.gameObject, this.partTorso.parent);
            this.torsoCenter        = Main.FindByName(centerTorso.transform, "Front").gameObject.GetComponent<NumericSlider>();
            this.torsoCenterB       = Main.FindByName(centerTorso.transform, "Rear").gameObject.GetComponent<NumericSlider>();
            Text        torsoCenterConfig = Main.FindByName(centerTorso.transform, "Location").gameObject.GetComponent<Text>();
                        this.torsoCenterMax = Main.FindByName(centerTorso.transform, "Max").gameObject.GetComponent<Text>();
            torsoCenterConfig.text = "Center Torso";

            GameObject rightTorso = GameObject.Instantiate(this.partTorso.gameObject, this.partTorso.parent);
            this.torsoRight = Main.FindByName(rightTorso.transform, "Front").gameObject.GetComponent<NumericSlider>();
            this.torsoRightB = Main.FindByName(rightTorso.transform, "Rear").gameObject.GetComponent<NumericSlider>();
            Text rightTorsoConfig = Main.FindByName(rightTorso.transform, "Location").gameObject.GetComponent<Text>();
                this.torsoRightMax = Main.FindByName(rightTorso.transform, "Max").gameObject.GetComponent<Text>();
            rightTorsoConfig.text = "Right Torso";

            // Limb rows clone the single-slider template but are parented under the torso
            // template's parent, so all rows share one container.
            GameObject leftArm = GameObject.Instantiate(this.partSimple.gameObject, this.partTorso.parent);
            this.armLeft = Main.FindByName(leftArm.transform, "Slider").gameObject.GetComponent<NumericSlider>();
            Text leftArmConfig = Main.FindByName(leftArm.transform, "Location").gameObject.GetComponent<Text>();
                this.armLeftMax = Main.FindByName(leftArm.transform, "Max").gameObject.GetComponent<Text>();
            leftArmConfig.text = "Left Arm";

            GameObject rightArm = GameObject.Instantiate(this.partSimple.gameObject, this.partTorso.parent);
            this.armRight = Main.FindByName(rightArm.transform, "Slider").gameObject.GetComponent<NumericSlider>();
            Text rightArmConfig = Main.FindByName(rightArm.transform, "Location").gameObject.GetComponent<Text>();
                this.armRightMax = Main.FindByName(rightArm.transform, "Max").gameObject.GetComponent<Text>();
            rightArmConfig.text = "Right Arm";

            GameObject leftLeg = GameObject.Instantiate(this.partSimple.gameObject, this.partTorso.parent);
            this.legLeft = Main.FindByName(leftLeg.transform, "Slider").gameObject.GetComponent<NumericSlider>();
            Text leftLegConfig = Main.FindByName(leftLeg.transform, "Location").gameObject.GetComponent<Text>();
                this.legLeftMax = Main.FindByName(leftLeg.transform, "Max").gameObject.GetComponent<Text>();
            leftLegConfig.text = "Left Leg";

            GameObject rightLeg = GameObject.Instantiate(this.partSimple.gameObject, this.partTorso.parent);
            this.legRight = Main.FindByName(rightLeg.transform, "Slider").gameObject.GetComponent<NumericSlider>();
            Text rightLegConfig = Main.FindByName(rightLeg.transform, "Location").gameObject.GetComponent<Text>();
                this.legRightMax = Main.FindByName(rightLeg.transform, "Max").gameObject.GetComponent<Text>();
            rightLegConfig.text = "Right Leg";

            // Each closure reads the slider field when it fires and passes its own location, so
            // one PointsChanged serves all eleven sliders.
            this.head.EitherChangeDelegate += delegate() 
            {
                this.PointsChanged(Critical.ArmorPointLocation.Head, this.head);
            };
            
            this.torsoCenter.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.TorsoC, this.torsoCenter);
            };
            this.torsoCenterB.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.TorsoC_B, this.torsoCenterB);
            };

            this.torsoLeft.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.TorsoL, this.torsoLeft);
            };
            this.torsoLeftB.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.TorsoL_B, this.torsoLeftB);
            };

            this.torsoRight.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.TorsoR, this.torsoRight);
            };
            this.torsoRightB.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.TorsoR_B, this.torsoRightB);
            };

            this.armRight.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.ArmR, this.armRight);
            };
            this.armLeft.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.ArmL, this.armLeft);
            };

            this.legRight.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.LegR, this.legRight);
            };
            this.legLeft.EitherChangeDelegate += delegate()
            {
                this.PointsChanged(Critical.ArmorPointLocation.LegL, this.legLeft);
            };

            // Restyles all eleven sliders; each slider's valueLabel must be set for this to work.
            ChangeSprites(this.head);

            ChangeSprites(this.torsoLeft);
            ChangeSprites(this.torsoLeftB);

            ChangeSprites(this.torsoRight);
            ChangeSprites(this.torsoRightB);

            ChangeSprites(this.torsoCenter);
            ChangeSprites(this.torsoCenterB);

            ChangeSprites(this.armRight);
            ChangeSprites(this.armLeft);

            ChangeSprites(this.legLeft);
            ChangeSprites(this.legRight);

            // Fills the labels once before _began is set. Without a diagram only the tons label
            // changes, and it reads 0 Tons.
            this.UpdateArmorLabel();

            this._began = true;
        }
    }
    
    /// <summary>
    /// Sets the slider to 20 units high, lets its value text overflow vertically instead of
    /// clipping, and swaps in the main UI's drop-down sprite.
    /// </summary>
    static void ChangeSprites(NumericSlider slider)
    {
        (slider.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 20.0f);
        slider.valueLabel.textComponent.verticalOverflow = VerticalWrapMode.Overflow;
        slider.valueLabel.image.sprite = MainUI.mainUI.sprite_dropDownGraphic1;
    }

    /// <summary>
    /// Reads and writes go straight to the variant. Without a diagram it reads 0 and writes are
    /// dropped.
    /// </summary>
    public float armorTons
    {
        get
        {
            if (this.labDiagram != null)
                return this.labDiagram.subject.armorTons;

            return 0.0f;
        }
        set
        {
            // Writing an equal value does nothing, and any other value triggers a label refresh.
            // This setter checks no range.
            if (this.labDiagram != null && value != this.labDiagram.subject.armorTons)
            {
                this.labDiagram.subject.armorTons = value;
                this.UpdateArmorLabel();
            }
        }
    }

    public Variant variant
    {
        get
        {
            if (this.labDiagram != null)
                return this.labDiagram.subject;

            return null;
        }
    }

    /// <summary>
    /// Every slider's change delegate calls this. A diagram must be set, because the variant is
    /// read without a null check.
    /// </summary>
    public void PointsChanged(Critical.ArmorPointLocation armorPart, NumericSlider fromSlider)
    {
        int newPts = fromSlider.numValueRaw;

        // Nothing happens when the slider already matches the stored total. Totals are floats, so
        // a fractional total never equals the int and is always replaced.
        if (newPts != this.variant.armor[armorPart].total)
        {
            // 1. We first put the current armor back into the primary pool.
            this.variant.armor[Critical.ArmorPointLocation.None].total += this.variant.armor[armorPart].total;

            // 2. We clamp our new number to the part's maximum.
            int resolvedPts = Mathf.Clamp(newPts, 0, this.variant.MaxAllowedArmorPoints(armorPart));

            // Clamp a little more depending on the part.
            switch (armorPart)
            {
                // For torso locations the request is clamped again, replacing the first clamp. Its
                // limit is the max minus the rounded-up total of the location returned by
                // Variant.WhichRearFrontTorso: a max of 40 with 12 there allows at most 28.
                case Critical.ArmorPointLocation.TorsoL:
                case Critical.ArmorPointLocation.TorsoL_B:
                case Critical.ArmorPointLocation.TorsoC:
                case Critical.ArmorPointLocation.TorsoC_B:
                case Critical.ArmorPointLocation.TorsoR:
                case Critical.ArmorPointLocation.TorsoR_B:
                    resolvedPts = Mathf.Clamp(newPts, 0,
                        this.variant.MaxAllowedArmorPoints(armorPart) - 
                        Mathf.CeilToInt(this.variant.armor[Variant.WhichRearFrontTorso(armorPart)].total)
                    );
                    break;
            }

            // The pool caps the result. In the arm case, the pool limit of 30 keeps 30, so the
            // pool drops to 0 and the arm holds 30. A negative request ends at 0 and returns all
            // the part's points.
            resolvedPts = Mathf.Clamp(resolvedPts, 0, Mathf.CeilToInt(this.variant.armor[Critical.ArmorPointLocation.None].total));
                        
            // 3. We take the clamped points from the pool and apply them to the part.
            this.variant.armor[Critical.ArmorPointLocation.None].total -= resolvedPts;
            this.variant.armor[armorPart].total = resolvedPts;
            // Writing the clamped value back makes the slider show the amount actually applied.
            fromSlider.numValueRaw = resolvedPts;

            // Update again.
            this.UpdateUnassignedLabel();
        }
    }

    /// <summary>
    /// Half-ton steps go through armorTons, which refreshes the labels; both buttons do nothing
    /// without a diagram.
    /// </summary>
    public void Button_AddArmorTons()
    {
        if (this.labDiagram != null)
            this.armorTons += 0.5f;
    }
    public void Button_RemArmorTons()
    {
        if (this.labDiagram != null)
            this.armorTons -= 0.5f;
    }

    private void UpdateArmorLabel()
    {
        if (this.armorTonsLabel != null)
            this.armorTonsLabel.text = this.armorTons.ToString() + " Tons";

        if (this.labDiagram != null && this.armorPointsLabel != null)
        {
            int pts = 0;

            // The sum includes every entry of the armor map, the unassigned pool under None among
            // them, each rounded up: a pool of 2.5 and a head of 9 give 12 Pts.
            foreach (var section in this.labDiagram.subject.armor)
            {
                pts += Mathf.CeilToInt(section.Value.total);
            }
            this.armorPointsLabel.text = pts.ToString() + " Pts";
        }

        this.UpdateUnassignedLabel();
    }

    private void UpdateUnassignedLabel()
    {
        if (this.unassignedPoints != null)
        {
            // The pool is shown as its raw float, not rounded. Without a diagram or a None entry
            // the old text stays.
            if (this.labDiagram != null && this.labDiagram.subject.armor.ContainsKey(Critical.ArmorPointLocation.None))
                this.unassignedPoints.text = this.labDiagram.subject.armor[Critical.ArmorPointLocation.None].total.ToString() + " Pts";
        }
    }

    /// <summary>
    /// Pushes the variant's totals, rounded up, back into all eleven sliders; it needs a diagram
    /// and a finished SetUp. Unlike the labDiagram setter, it does not rewrite the value labels.
    /// </summary>
    public void RefreshPointsSliders()
    {
        this.head.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.Head));

        this.torsoCenter.numValueRaw    = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC));
        this.torsoCenterB.numValueRaw   = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC_B));
        this.torsoLeft.numValueRaw      = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL));
        this.torsoLeftB.numValueRaw     = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL_B));
        this.torsoRight.numValueRaw     = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR));
        this.torsoRightB.numValueRaw    = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR_B));

        this.armLeft.numValueRaw        = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.ArmL));
        this.armRight.numValueRaw       = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.ArmR));

        this.legRight.numValueRaw        = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.LegR));
        this.legLeft.numValueRaw         = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.LegL));
        
    }

    /// <summary>
    /// Lets the variant spread its points, then reloads the sliders and the unassigned label; the
    /// tons and total points labels catch up on the next Update.
    /// </summary>
    public void AutoDistributeArmor()
    {
        if (this.variant != null)
        {
            this.variant.AutoDistributeArmorPoints();
            this.RefreshPointsSliders();
            this.UpdateUnassignedLabel();
        }
    }
}
