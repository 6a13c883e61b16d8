/*
 * Drives an enemy that appears at a waypoint after a random 2 to 5 second delay and wanders a grid
 * of 160-unit cells. When it comes within 200 units of the hero, it stops to attack the hero's
 * tile or one next to it. Frost and Flame kinds leave a charge orb on that tile, while a Hunter
 * strikes it. Spawn must be called before Step or Draw, because it sets the gameplay screen, the
 * kind and the first waypoint. Step then moves the pursuer from waiting to moving to attacking and
 * raises Finished for the caller. SetContent must run before the first construction, since the
 * constructor loads every texture through the static content manager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core;

public sealed partial class Pursuer : XN4DirectionSprite {
    /// <summary>
    /// Shared by every instance. It is null until SetContent is called, and constructing a Pursuer
    /// before then throws when the constructor tries to load textures.
    /// </summary>
    private static ContentManager content;
    private GameplayScreen gameplay;
    private XNTextE label;
    private Pursuer.PursuerKind kind;
    private XNParticleSystem trail;
    private Vector2 previousPosition;
    private Vector2 currentPosition;
    private Vector2 nextPosition;
    private Point currentCell;
    private Point previousCell;
    /// <summary>
    /// Reused each time a waypoint is chosen: up to four open neighbour cells, each paired with the
    /// world position 160 units away in that direction.
    /// </summary>
    private List<KeyValuePair<Point, Vector2>> candidates;
    /// <summary>
    /// Fraction of the current 160-unit hop already covered, from 0 to 1; with speed 1 a hop takes
    /// one second.
    /// </summary>
    private float progress;
    private float speed;
    private bool waiting;
    private bool attacking;
    /// <summary>
    /// Counts down the spawn delay while waiting. It counts up during an attack wind-up and during
    /// a Hunter's blind move, and is zeroed between those uses.
    /// </summary>
    private TimeSpan timer;
    /// <summary>
    /// Capacity nine covers the hero's own tile plus its eight neighbours.
    /// </summary>
    private List<TileSprite> targetTiles;
    private XNSprite reticle;
    private TileSprite targetTile;
    private TimeSpan reticleTime;
    /// <summary>
    /// Raised after a finished attack, except for a Hunter on a Boss damage type. It is also raised
    /// after a Hunter's blind strike and when the boss is defeated. Spawn clears it.
    /// </summary>
    public bool Finished;

    public Pursuer() {
        // Three sets of four views are added, one set per kind. The set index is what Spawn passes
        // to SetAnimation: 0 for Frost, 1 for Flame and 2 for Hunter.
        base.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828494)), new Vector2(39f, 50f), StringResolver.ResolveString(-387828520), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828527)), new Vector2(35f, 49f), StringResolver.ResolveString(-387828417), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828428)), new Vector2(45f, 47f), StringResolver.ResolveString(-387828451), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828527)), new Vector2(35f, 49f), StringResolver.ResolveString(-387828374), 0.05f, XNAnimationFrameDirection.Forward, true));
        // Each set's Left view reuses the Right texture and frame size, mirrored here.
        base.GetAnimation (XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
        base.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828381)), new Vector2(39f, 50f), StringResolver.ResolveString(-387828407), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828410)), new Vector2(35f, 49f), StringResolver.ResolveString(-387828308), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828315)), new Vector2(45f, 47f), StringResolver.ResolveString(-387828350), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828410)), new Vector2(35f, 49f), StringResolver.ResolveString(-387828325), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.GetAnimation (XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;
        base.AddAnimation(XN4DirectionSprite.SpriteView.Down, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828336)), new Vector2(37f, 52f), StringResolver.ResolveString(-387828232), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828234)), new Vector2(40f, 51f), StringResolver.ResolveString(-387828258), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Up, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828268)), new Vector2(35f, 49f), StringResolver.ResolveString(-387828161), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387828234)), new Vector2(40f, 51f), StringResolver.ResolveString(-387828171), 0.05f, XNAnimationFrameDirection.Forward, true));
        base.GetAnimation (XN4DirectionSprite.SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;
        this.SortLevel = 1;
        this.reticle = new XNSprite(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387829306)));
        this.reticle.Scale = new Vector2(1f);
        this.reticle.SortLevel = 9;
        this.label = new XNTextE();
        this.trail = new SmokeParticles(Pursuer.content.Load<Texture2D>(StringResolver.ResolveString(-387826728)), 50);
        this.trail.SortLevel = 1;
        this.candidates = new List<KeyValuePair<Point, Vector2>>();
        this.targetTiles = new List<TileSprite>(9);
    }

    public static void SetContent(ContentManager contentManager) {
        Pursuer.content = contentManager;
    }

    /// <summary>
    /// The order matters. The cells and positions, and the gameplay screen used by IsBlocked, must
    /// be set before ChooseNextWaypoint runs. Both cells start equal, so no neighbour is excluded
    /// on the first choice.
    /// </summary>
    public void Spawn(Pursuer.PursuerKind kind, string caption, GameplayScreen screen, Waypoint waypoint) {
        this.gameplay = screen;
        this.kind = kind;
        switch (kind) {
            case Pursuer.PursuerKind.Frost:
                this.SetAnimation(0);
                this.Scale = Vector2.One;
                break;

            case Pursuer.PursuerKind.Flame:
                this.SetAnimation(1);
                this.Scale = Vector2.One;
                break;

            case Pursuer.PursuerKind.Hunter:
                this.SetAnimation(2);
                this.Scale = new Vector2(1.3f);
                this.reticleTime = TimeSpan.Zero;
                this.reticle.Rotation = 0f;
                break;
        }
        this.currentCell = waypoint.CellOffset;
        this.previousCell = waypoint.CellOffset;
        this.previousPosition = waypoint.Position;
        this.currentPosition = waypoint.Position;
        this.nextPosition = this.ChooseNextWaypoint();
        this.Position = waypoint.Position;
        this.trail.Clear();
        this.progress = 0f;
        this.speed = 1f;
        this.waiting = true;
        this.attacking = false;
        // The random 2 to 5 second delay before the pursuer appears; it stays hidden until then.
        this.timer = TimeSpan.FromSeconds((double) XNMath.RandomBetween(2f, 5f));
        this.label.Initialise(caption, new Vector2(this.Position.X, this.Position.Y - 40f), 0f, new Vector2(0.6f), Color.White, XNTextAlignment.Center);
        this.Finished = false;
    }

    public void Step(TimeSpan elapsed) {
        // Checked before the waiting branch, so a Hunter in a Boss fight disappears in smoke once
        // the boss falls, even before it has appeared. This branch and the waiting branch return
        // early, so neither emits trail smoke.
        if (this.kind == Pursuer.PursuerKind.Hunter && this.gameplay.damageType == GameplayScreen.DamageType.Boss && this.gameplay.bossDefeated) {
            this.gameplay.SpawnSmoke(this.Position, this.Scale, Color.White);
            this.Finished = true;
            return;
        } else if (this.waiting) {
            this.timer -= elapsed;
            if (this.timer.TotalSeconds <= 0.0) {
                this.gameplay.SpawnSmoke(this.Position, Vector2.One, Color.White);
                // Zeroed because the moving and attacking phases count the timer upwards from
                // here.
                this.timer = TimeSpan.Zero;
                this.waiting = false;
            }
            return;
        } else if (this.attacking) {
            this.timer += elapsed;
            // Wind-up before the hit lands: 1 second for a Hunter, half a second for the other
            // kinds. The pursuer stays put and its label does not move meanwhile.
            if (this.timer.TotalSeconds > ((this.kind == Pursuer.PursuerKind.Hunter) ? 1.0 : 0.5)) {
                switch (this.kind) {
                    case Pursuer.PursuerKind.Frost:
                        this.gameplay.SpawnSmoke(this.Position, this.Scale, Color.LightSkyBlue);
                        this.gameplay.SpawnSmoke(this.targetTile.Position, Vector2.One, Color.LightSkyBlue);
                        this.gameplay.SpawnCharge(ChargeOrb.ChargeKind.Linear, this.targetTile.Position, this.targetTile);
                        break;

                    case Pursuer.PursuerKind.Flame:
                        this.gameplay.SpawnSmoke(this.Position, this.Scale, Color.Red);
                        this.gameplay.SpawnSmoke(this.targetTile.Position, Vector2.One, Color.Red);
                        this.gameplay.SpawnCharge(ChargeOrb.ChargeKind.Swirling, this.targetTile.Position, this.targetTile);
                        break;

                    case Pursuer.PursuerKind.Hunter:
                        this.gameplay.SpawnSmoke(this.Position, this.Scale, Color.Red);
                        this.gameplay.SpawnSmoke(this.targetTile.Position, Vector2.One, this.gameplay.currentEffect.HasMode ? Color.SkyBlue : Color.Red);
                        this.gameplay.StrikeTile(this.targetTile, 1);
                        break;
                }
                // In a Boss fight a Hunter returns to moving and can attack again. Any other case
                // ends this pursuer.
                if (this.kind == Pursuer.PursuerKind.Hunter && this.gameplay.damageType == GameplayScreen.DamageType.Boss) {
                    this.attacking = false;
                }
                else {
                    this.Finished = true;
                }
                this.timer = TimeSpan.Zero;
            }
            if (this.kind == Pursuer.PursuerKind.Hunter) {
                // The reticle turns at 10 radians a second, about 1.6 turns, while the Hunter
                // winds up.
                this.reticle.Rotation = this.reticle.Rotation + ((float) elapsed.TotalSeconds * 10f);
            }
        }
        else {
            // Any overshoot past 1 is dropped when the hop completes, so the next hop starts
            // exactly at the reached waypoint.
            this.progress += this.speed * (float) elapsed.TotalSeconds;
            this.Position = Vector2.Lerp(this.currentPosition, this.nextPosition, this.progress);
            if (this.progress >= 1f) {
                this.previousPosition = this.currentPosition;
                this.currentPosition = this.nextPosition;
                this.nextPosition = this.ChooseNextWaypoint();
                this.progress = 0f;
            }
            // With no mode active, a Hunter never seeks the hero. After one second of moving it
            // strikes a random tile and finishes, and the timer is not reset here.
            if (this.kind == Pursuer.PursuerKind.Hunter && !this.gameplay.currentEffect.HasMode) {
                this.timer += elapsed;
                if (this.timer.TotalSeconds >= 1.0) {
                    this.gameplay.SpawnSmoke(this.Position, this.Scale, Color.White);
                    this.gameplay.StrikeTile(this.gameplay.GetRandomTile(), 1);
                    this.Finished = true;
                }
            }
            else if (Vector2.Distance(this.Position, Hero.Instance.Position) < 200f) {
                // A Hunter only reaches this check while a mode is active, and it does not attack
                // while that effect is Stealth. Frost and Flame attack whenever they are in range.
                if (this.kind != Pursuer.PursuerKind.Hunter || this.gameplay.currentEffect.Kind != EffectSprite.EffectKind.Stealth) {
                    this.attacking = true;
                    this.FaceHero();
                    this.targetTile = this.PickTargetTile();
                    if (this.kind == Pursuer.PursuerKind.Hunter) {
                        this.reticle.Position = this.targetTile.Position;
                    }
                }
            }
            this.label.Position = new Vector2(this.Position.X, this.Position.Y - 40f);
        }
        // Smoke trails 15 units below the sprite, on every step that reaches this point, even
        // after Finished has been raised this step.
        switch (this.kind) {
            case Pursuer.PursuerKind.Frost:
                this.trail.Add(new Vector2(this.Position.X, this.Position.Y + 15f), Color.Black, Color.White);
                break;

            case Pursuer.PursuerKind.Flame:
                this.trail.Add(new Vector2(this.Position.X, this.Position.Y + 15f), Color.Black, Color.Red);
                break;

            case Pursuer.PursuerKind.Hunter:
                this.trail.Add(new Vector2(this.Position.X, this.Position.Y + 15f), Color.Black, Color.Red);
                break;
        }
        this.trail.Update(elapsed);
    }

    /// <summary>
    /// The hero's tile is always a candidate, along with each unblocked neighbour, taken clockwise
    /// from the left. All candidates are equally likely. With three open neighbours, for example,
    /// the hero's own tile is picked one time in four.
    /// </summary>
    private TileSprite PickTargetTile() {
        this.targetTiles.Clear();
        Point cell = Hero.Instance.CurrentTile.Cell;
        this.targetTiles.Add(Hero.Instance.CurrentTile);
        if (!this.gameplay.IsBlocked(cell.X - 1, cell.Y)) {
            this.targetTiles.Add(this.gameplay.tiles[this.gameplay.map[cell.X - 1, cell.Y]]);
        }
        if (!this.gameplay.IsBlocked(cell.X - 1, cell.Y - 1)) {
            this.targetTiles.Add(this.gameplay.tiles[this.gameplay.map[cell.X - 1, cell.Y - 1]]);
        }
        if (!this.gameplay.IsBlocked(cell.X, cell.Y - 1)) {
            this.targetTiles.Add(this.gameplay.tiles[this.gameplay.map[cell.X, cell.Y - 1]]);
        }
        if (!this.gameplay.IsBlocked(cell.X + 1, cell.Y - 1)) {
            this.targetTiles.Add(this.gameplay.tiles[this.gameplay.map[cell.X + 1, cell.Y - 1]]);
        }
        if (!this.gameplay.IsBlocked(cell.X + 1, cell.Y)) {
            this.targetTiles.Add(this.gameplay.tiles[this.gameplay.map[cell.X + 1, cell.Y]]);
        }
        if (!this.gameplay.IsBlocked(cell.X + 1, cell.Y + 1)) {
            this.targetTiles.Add(this.gameplay.tiles[this.gameplay.map[cell.X + 1, cell.Y + 1]]);
        }
        if (!this.gameplay.IsBlocked(cell.X, cell.Y + 1)) {
            this.targetTiles.Add(this.gameplay.tiles[this.gameplay.map[cell.X, cell.Y + 1]]);
        }
        if (!this.gameplay.IsBlocked(cell.X - 1, cell.Y + 1)) {
            this.targetTiles.Add(this.gameplay.tiles[this.gameplay.map[cell.X - 1, cell.Y + 1]]);
        }
        return this.targetTiles[XNMath.Random.Next(this.targetTiles.Count)];
    }

    /// <summary>
    /// Splits the circle into four quarter-turn sectors centred on each view. As the checks imply,
    /// angle 0 maps to Up and a quarter turn to Right. A hero straight to the right, at about 1.57,
    /// falls in the Right sector, between 0.785 and 2.356.
    /// </summary>
    private void FaceHero() {
        float angle = XNMath.AngleFromDirection(XNMath.GetDirection(this.Position, Hero.Instance.Position));
        if (angle < 0.7853982f || angle >= 5.4977875f) {
            this.SetView(XN4DirectionSprite.SpriteView.Up);
        }
        else if (angle < 2.3561945f) {
            this.SetView(XN4DirectionSprite.SpriteView.Right);
        }
        else if (angle < 3.926991f) {
            this.SetView(XN4DirectionSprite.SpriteView.Down);
        }
        else {
            this.SetView(XN4DirectionSprite.SpriteView.Left);
        }
    }

    /// <summary>
    /// Picks a random open orthogonal neighbour other than the cell just left, so the pursuer does
    /// not backtrack unless it must. On return, the current cell is the destination and the
    /// previous cell is the one being left.
    /// </summary>
    private Vector2 ChooseNextWaypoint() {
        this.candidates.Clear();
        Point key;
        key = new Point();
        if (!this.gameplay.IsBlocked(this.currentCell.X, this.currentCell.Y - 1)) {
            key.X = this.currentCell.X;
            key.Y = this.currentCell.Y - 1;
            if (key != this.previousCell) {
                this.candidates.Add(new KeyValuePair<Point, Vector2>(key, new Vector2(this.currentPosition.X, this.currentPosition.Y - 160f)));
            }
        }
        if (!this.gameplay.IsBlocked(this.currentCell.X, this.currentCell.Y + 1)) {
            key.X = this.currentCell.X;
            key.Y = this.currentCell.Y + 1;
            if (key != this.previousCell) {
                this.candidates.Add(new KeyValuePair<Point, Vector2>(key, new Vector2(this.currentPosition.X, this.currentPosition.Y + 160f)));
            }
        }
        if (!this.gameplay.IsBlocked(this.currentCell.X - 1, this.currentCell.Y)) {
            key.X = this.currentCell.X - 1;
            key.Y = this.currentCell.Y;
            if (key != this.previousCell) {
                this.candidates.Add(new KeyValuePair<Point, Vector2>(key, new Vector2(this.currentPosition.X - 160f, this.currentPosition.Y)));
            }
        }
        if (!this.gameplay.IsBlocked(this.currentCell.X + 1, this.currentCell.Y)) {
            key.X = this.currentCell.X + 1;
            key.Y = this.currentCell.Y;
            if (key != this.previousCell) {
                this.candidates.Add(new KeyValuePair<Point, Vector2>(key, new Vector2(this.currentPosition.X + 160f, this.currentPosition.Y)));
            }
        }
        Vector2 value;
        // At a dead end the two cells swap and the pursuer heads back to the position it came
        // from. Step has already moved that position into previousPosition. Right after Spawn,
        // both cells and positions are the spawn point, so a boxed-in pursuer stays put and tries
        // again a second later.
        if (this.candidates.Count == 0) {
            key = this.previousCell;
            this.previousCell = this.currentCell;
            this.currentCell = key;
            value = this.previousPosition;
        }
        else {
            this.previousCell = this.currentCell;
            KeyValuePair<Point, Vector2> keyValuePair = this.candidates[XNMath.Random.Next(this.candidates.Count)];
            this.currentCell = keyValuePair.Key;
            value = keyValuePair.Value;
        }
        // Horizontal movement is checked first. A hop with no change in X faces Up when Y falls
        // and Down otherwise, including a zero-length hop.
        if (value.X < this.currentPosition.X) {
            this.SetView(XN4DirectionSprite.SpriteView.Left);
        }
        else if (value.X > this.currentPosition.X) {
            this.SetView(XN4DirectionSprite.SpriteView.Right);
        }
        else if (value.Y < this.currentPosition.Y) {
            this.SetView(XN4DirectionSprite.SpriteView.Up);
        }
        else {
            this.SetView(XN4DirectionSprite.SpriteView.Down);
        }
        return value;
    }

    public override void Draw(TimeSpan elapsed, SpriteBatch spriteBatch) {
        // Nothing is drawn during the spawn delay. While attacking, the base draw gets zero
        // elapsed time, so the pose is held through the wind-up.
        if (!this.waiting) {
            this.trail.Draw(spriteBatch);
            if (!this.attacking) {
                base.Draw(elapsed, spriteBatch);
            }
            else {
                base.Draw(TimeSpan.Zero, spriteBatch);
                if (this.kind == Pursuer.PursuerKind.Hunter) {
                    this.reticle.Draw(spriteBatch);
                }
            }
            this.label.Draw(spriteBatch);
        }
    }

    /// <summary>
    /// A Hunter strikes the tile it targets; Frost and Flame leave a charge orb there.
    /// </summary>
    public enum PursuerKind {
        Hunter,
        Frost,
        Flame
    }
}
