/*
 * Steers each boid ship every physics step by summing per-ship desire vectors into arrays indexed
 * by ship.Index, then turning and thrusting toward them. PerformUpdate first gathers desires:
 * avoidance, screen pull, tactic moves, drift stop and aim headings. It then rotates and thrusts
 * the ships, refreshes each ship's Aim point and weapon, and removes dead ships last. Ships sit in
 * per-tactic lists, and tactic switches are queued and applied in one batch so those lists are
 * never edited while being iterated. Ships and teams register through Add before Close, which
 * sizes the per-ship arrays and puts all ships in Disengage.
 */
namespace Slipways.Boids {

using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Randomizing;
using UnityEngine;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Teams;
using Tactics;
using Weapons;

[SpawnsView(typeof(VFlock))]
public class Flock : Model
{
    const float AimLookahead = 0.75f;


    public List<Team> Teams { get; } = new List<Team>();
    List<VBoidShip> InitialShips { get; } = new List<VBoidShip>();
    List<VBoidShip> _ships;
    /// <summary>
    /// Indexed by (int)Tactic; _removedFromTactic and _addedToTactic hold pending switches that
    /// ApplyTacticChanges folds into these lists.
    /// </summary>
    List<VBoidShip>[] _shipsByTactic;
    List<VBoidShip>[] _removedFromTactic;
    List<VBoidShip>[] _addedToTactic;
    /// <summary>
    /// Per-ship desire arrays sized once by Close; after removals, entries past _ships.Count are
    /// simply not visited.
    /// </summary>
    Vector3[] _accumulatedMove;
    Vector3[] _accumulatedHeading;
    Vector3[] _accumulatedAvoidance;

    /// <summary>
    /// For each ship index, the indices of opposing ships found within avoidance range this tick;
    /// ApplyChaseMoves reads it when retargeting.
    /// </summary>
    List<int>[] _localEnemies;

    // tweaks
        // Chase / Attack
        const float ChaseAcceptableDistance = 25; // start closing in or firing when reaching this distance
        const float ChaseAcceptableDistanceInv = 1 / ChaseAcceptableDistance;

        const float ShootingDistance = 36;
        const float ShootingDistanceInv = 1 / ShootingDistance;

        const float PassByDistance = 5;

        // Disengage
        const float MaxDisengageDistance = 400;
        const float DisengagePremultiply = 15;

        // Aim desire
        const float AimDistance = 72;
        const float AimDistanceInv = 1 / AimDistance;

        // Avoidance
        public const float AvoidanceDistance = 16;
        public const float AvoidanceRev = 1 / AvoidanceDistance;
        /// <summary> Lock to screen: keep it soft, idealy it just adds up with other desires </summary>
        static readonly Vector3 ScreenPull = new Vector3(1f / 20, 1f / 20, 1f / 12);

        const float DesireThreshold = 0.1f;

    public ICollection<VBoidShip> Ships => _ships;


    internal void PerformUpdate()
    {
        // Order matters: rotation is applied before thrust so WorkTowardsDesiredMoves checks
        // alignment against the new facing, and dead ships are removed last so ship.Index stays
        // valid for every array access in the tick.
        UpdateDesires();
        WorkTowardsDesiredHeadings();
        WorkTowardsDesiredMoves();

        TickTimeAndUpdateInvariants();
        RemoveDeadShipsAndReindex();
    }

    void UpdateDesires()
    {
        // Cleared each tick because every desire below adds into it with +=.
        SetArray(_accumulatedMove, Vector3.zero);

        // Must run before ApplyChaseMoves, since it rebuilds _localEnemies used for retargeting.
        DesireAvoidance(2);
        DesireBeingOnScreen(2);

        ApplyChaseMoves(1.0f);
        ApplyDisengageMoves(1.0f);
        // Both tactic passes above only queue switches; once they are applied here, ships newly in
        // ChaseEnemy already get an aim heading in ApplyAimHeadings this tick.
        ApplyTacticChanges();

        // Caps the summed move at length 1 so the drift term works against a bounded vector, and
        // again afterwards because that term can push it back over 1.
        NormalizeMoves();
        DesireDriftStop(AimLookahead);

        NormalizeMoves();

        TranslateMoveDesiresToHeadingDesires(1.0f);
        ApplyAimHeadings(6);
    }

    void TickTimeAndUpdateInvariants()
    {
        int count = _ships.Count;
        for (var i = 0; i < count; i++) {
            var ship = _ships[i];
            var position = ship.Transform.position;
            // Aim is the position predicted AimLookahead seconds ahead at current velocity;
            // avoidance, target picking and aim headings use it instead of the raw position.
            ship.Aim = position + ship.RigidBody.velocity * AimLookahead;
            ship.Weapon.Tick(0.02f);
        }
    }

    void ApplyTacticChanges()
    {
        for (int tacticId = 0; tacticId < (int) Tactic.Count; ++tacticId) {
            var byTactics = _shipsByTactic[tacticId];
            foreach (var ship in _removedFromTactic[tacticId]) {
                byTactics.Remove(ship);
            }
            byTactics.AddRange(_addedToTactic[tacticId]);
            _removedFromTactic[tacticId].Clear();
            _addedToTactic[tacticId].Clear();
        }
    }

    void ApplyChaseMoves(float strength)
    {
        foreach (var attacker in _shipsByTactic[(int)Tactic.ChaseEnemy]) {
            var index = attacker.Index;
            var position = attacker.Transform.position;

            var enemy = attacker.tactics.targetedEnemy;
            // A dead target sends the attacker to Disengage and skips the rest of its chase step.
            if (enemy.Target.IsDead) {
                SwitchTactics(attacker, Tactic.Disengage);
                continue;
            }

            var toEnemy = enemy.Transform.position - position;
            var attackVector = attacker.tactics.attackVector;
            // Steers toward a point PassByDistance units from the enemy along attackVector rotated
            // into the attacker's frame, so the attacker flies past its target rather than
            // straight at it.
            var toTarget = (enemy.Transform.position + attacker.Transform.rotation * attackVector * PassByDistance) - position;

            var sqrDistToEnemy = toEnemy.sqrMagnitude;
            var urgency = Mathf.Clamp01(sqrDistToEnemy * ChaseAcceptableDistanceInv);
            _accumulatedMove[index] += urgency * strength * toTarget.normalized;

            if (attacker.Weapon.State == WeaponState.Ready) {
                var probabilityByDist = 1 - sqrDistToEnemy * ShootingDistanceInv;
                if (Randomness.WithProbability(probabilityByDist) && sqrDistToEnemy < ShootingDistance) {
                    var targetedEnemy = attacker.tactics.targetedEnemy;
                    attacker.Weapon.Fire(World, attacker, targetedEnemy);
                }
            }

            // Beyond squared distance 144 (12 units) the attacker may switch to whichever nearby
            // enemy in _localEnemies lies most nearly ahead, scored by the dot of its forward axis
            // with the unit direction to that enemy.
            if (sqrDistToEnemy > 144) {
                if (_localEnemies[index].Count > 0) {
                    // look for better target
                    var forward = attacker.Transform.rotation * Vector3.forward;
                    var closestDotTargetId =  _localEnemies[index].MaxBy(ei => Vector3.Dot(forward, (_ships[ei].Transform.position - position).normalized));
                    attacker.tactics.targetedEnemy = _ships[closestDotTargetId];
                }
            }

            // Once the weapon has spent its whole charges and is Cooling, the ship breaks off
            // until it recharges.
            if (attacker.Weapon.State == WeaponState.Cooling) {
                SwitchTactics(attacker, Tactic.Disengage);
            }
        }
    }

    void ApplyDisengageMoves(float strength)
    {
        foreach (var ship in _shipsByTactic[(int)Tactic.Disengage]) {
            var index = ship.Index;
            var accumulated = Vector3.zero;
            var shipPosition = ship.Transform.position;
            // TeamIndex ^ 1 maps team 0 to 1 and team 1 to 0, giving the opposing team when there
            // are two.
            var enemies = Teams[ship.TeamIndex ^ 1].Ships;
            foreach (var enemy in enemies) {
                var enemyPosition = enemy.Transform.position;
                var attraction = shipPosition - enemyPosition;

                var distanceSq = attraction.sqrMagnitude;
                if (distanceSq < MaxDisengageDistance) {
                    // Dividing the offset by its squared length gives a vector of length
                    // 1/distance pointing away from the enemy, so nearer enemies push harder; one
                    // enemy 10 units away gives 0.1, which is scaled by 15 to 1.5 and then cut
                    // back to 1.
                    accumulated += attraction / distanceSq;
                }
            }
            accumulated *= DisengagePremultiply;
            if (accumulated.sqrMagnitude > 1) {
                accumulated.Normalize();
            }

            _accumulatedMove[index] += accumulated * strength;

            // A ready weapon sends the ship back to ChaseEnemy with a fresh target and a random
            // pass-by direction in the XY plane (Vector3.left rotated about Z).
            if (ship.Weapon.State == WeaponState.Ready && enemies.Count > 0) {
                var data = new TacticalData {
                    tactic = Tactic.ChaseEnemy,
                    targetedEnemy = PickNewTarget(ship, enemies),
                    attackVector = Quaternion.Euler(0, 0, Randomness.Float(0, 360)) * Vector3.left
                };
                SwitchTactics(ship, data);
            }
        }
    }

    /// <summary>
    /// Draws random enemies until one passes WithProbability(4 / distance), measured between Aim
    /// points, so nearer enemies are accepted more readily; at distance 8 the argument is 0.5.
    /// </summary>
    VBoidShip PickNewTarget(VBoidShip ship, List<VBoidShip> enemies)
    {
        if (enemies.Count == 0) {
            return null;
        }

        VBoidShip target;
        float distance;
        do {
            target = Randomness.Pick(enemies);
            distance = (target.Aim - ship.Aim).magnitude;
        } while (!Randomness.WithProbability(4 / distance));

        return target;
    }

    void SwitchTactics(VBoidShip ship, Tactic tactic)
    {
        SwitchTactics(ship, new TacticalData {tactic = tactic});
    }

    /// <summary>
    /// Only queues the change, because callers run inside foreach loops over _shipsByTactic and
    /// editing a List during enumeration throws; ApplyTacticChanges applies the queue later in
    /// UpdateDesires.
    /// </summary>
    void SwitchTactics(VBoidShip ship, TacticalData newTactics)
    {
        _removedFromTactic[(int)ship.tactics.tactic].Add(ship);
        ship.tactics = newTactics;
        _addedToTactic[(int)ship.tactics.tactic].Add(ship);
    }

    void TranslateMoveDesiresToHeadingDesires(float strength)
    {
        var count = _ships.Count;
        for (int index = 0; index < count; ++index) {
            _accumulatedHeading[index] = _accumulatedMove[index] * strength;
        }
    }

    void ApplyAimHeadings(float strength)
    {
        foreach (var ship in _shipsByTactic[(int)Tactic.ChaseEnemy]) {
            var index = ship.Index;
            var position = ship.Transform.position;
            // A missing target falls back to the origin instead of throwing.
            var enemyAim = ship.tactics.targetedEnemy?.Aim ?? Vector3.zero;

            var toAttack = enemyAim - position;
            var sqrDist = toAttack.sqrMagnitude;
            if (sqrDist < AimDistance) {
                var factor = 1 - sqrDist * AimDistanceInv;
                _accumulatedHeading[index] += toAttack.normalized * factor * strength;
            }
        }
    }

    void DesireAvoidance(float strength)
    {
        SetArray(_accumulatedAvoidance, Vector3.zero);

        int count = _ships.Count;
        for (var i = 0; i < count; i++) {
            _localEnemies[i].Clear();
        }

        // Each unordered pair is visited once (j starts at i + 1) and both ships get equal and
        // opposite pushes; shipB.Index equals j, so both index the same arrays. Aim points 2 apart
        // give distSq 4 and a push of length 1 - 4/16 = 0.75.
        for (var i = 0; i < count; i++) {
            var shipA = _ships[i];
            var aimA = shipA.Aim;
            for (var j = i + 1; j < count; j++) {
                var shipB = _ships[j];
                var aimB = shipB.Aim;

                var dir = aimA - aimB;
                var distSq = dir.sqrMagnitude;
                if (distSq < AvoidanceDistance) {
                    var accVector = dir.normalized * (1 - (distSq * AvoidanceRev));
                    _accumulatedAvoidance[i] += accVector;
                    _accumulatedAvoidance[shipB.Index] -= accVector;

                    if (shipB.Team != shipA.Team) {
                        _localEnemies[i].Add(shipB.Index);
                        _localEnemies[shipB.Index].Add(i);
                    }
                }
            }
        }

        for (int i = 0; i < count; i++) {
            var avoidanceVec = _accumulatedAvoidance[i];
            var sqrMag = avoidanceVec.sqrMagnitude;
            // Caps each ship's total avoidance at length 1 before weighting it by strength.
            if (sqrMag > 1) {
                avoidanceVec /= Mathf.Sqrt(sqrMag);
            }
            _accumulatedMove[i] += strength * avoidanceVec;
        }
    }

    void DesireBeingOnScreen(float strength)
    {
        var count = _ships.Count;
        for (var index = 0; index < count; index++) {
            var position = _ships[index].Transform.position;
            // Scales x and y by 1/20 and z by 1/12; a squared length above 1 means the ship is
            // outside that ellipsoid. At (30, 0, 0) this gives (1.5, 0, 0) and distSq 2.25, so the
            // ship is pulled toward the origin by 1.25 × strength = 2.5.
            var vPos = new Vector3(position.x * ScreenPull.x, position.y * ScreenPull.y, position.z * ScreenPull.z);

            var distSq = vPos.sqrMagnitude;
            if (distSq > 1) {
                distSq -= 1;
                _accumulatedMove[index] -= (position.normalized * distSq) * strength;
            }
        }
    }

    void NormalizeMoves()
    {
        for (int index = 0, count = _ships.Count; index < count; ++index) {
            if (_accumulatedMove[index].sqrMagnitude > 1) {
                _accumulatedMove[index].Normalize();
            }
        }
    }

    void DesireDriftStop(float strength)
    {
        for (int index = 0, count = _ships.Count; index < count; ++index) {
            var velocity = _ships[index].RigidBody.velocity;
            var move = _accumulatedMove[index];

            // Removes the part of velocity along move (an exact projection only when move has
            // length 1, which NormalizeMoves allows but does not force), leaving sideways drift
            // that the subtraction then steers against.
            var tangent = velocity - (move * Vector3.Dot(velocity, move));
            if (tangent.sqrMagnitude > 1) {
                tangent.Normalize();
            }
            _accumulatedMove[index] -= tangent * strength;
        }
    }

    void WorkTowardsDesiredHeadings()
    {
        var count = _ships.Count;
        var dt = Time.fixedDeltaTime;
        for (int i = 0; i < count; i++) {
            var ship = _ships[i];
            var accHeading = _accumulatedHeading[i];
            // A summed heading shorter than about 0.32 (squared 0.1) leaves the rotation
            // unchanged.
            if (accHeading.sqrMagnitude < DesireThreshold) {
                continue;
            }

            var facingQuat = VBoidShip.FacingFromHeading(accHeading);
            // RotateTowards limits the turn to RotationSpeed degrees per second of fixed time
            // step.
            var newQuat = Quaternion.RotateTowards(ship.Transform.rotation, facingQuat, ship.Target.RotationSpeed * dt);
            ship.Transform.rotation = newQuat;
        }
    }

    void WorkTowardsDesiredMoves()
    {
        var count = _ships.Count;
        for (int i = 0; i < count; i++) {
            var ship = _ships[i];
            var move = _accumulatedMove[i];

            if (move.sqrMagnitude < DesireThreshold) {
                // Weak desires still call ThrustEngine with power 0 so the exhaust glow keeps
                // fading.
                ship.ThrustEngine(move, 0);
                continue;
            }

            // Thrust fires only when the nose is within about 26 degrees (cos 0.9) of the desired
            // move; otherwise the ship waits for WorkTowardsDesiredHeadings to turn it.
            var forwardDot = Vector3.Dot(ship.Transform.rotation * Vector3.forward, move.normalized);
            if (move.sqrMagnitude >= DesireThreshold && forwardDot > 0.9f) {
                ship.ThrustEngine(move, 1);
            } else {
                ship.ThrustEngine(move, 0);
            }
        }
    }

    /// <summary>
    /// Removes dead ships by moving the last entry into the gap and giving it the gap's Index,
    /// keeping Index equal to list position. idx is not advanced after a swap, so the moved-in ship
    /// is checked too.
    /// </summary>
    void RemoveDeadShipsAndReindex()
    {
        var i = _ships.Count - 1;
        var idx = 0;
        while (idx <= i) {
            var ship = _ships[idx];
            if (ship.Target.IsDead) {
                ship.Target.Discard();
                _shipsByTactic[(int)ship.tactics.tactic].Remove(ship);
                ship.Team.Remove(ship);
                _ships[idx] = _ships[i];
                _ships[idx].Index = idx;
                _ships.RemoveAt(i);
                --i;
            } else {
                ++idx;
            }
        }
    }

    /// <summary>
    /// Returns the team's position in Teams, which Team stores as its Index.
    /// </summary>
    public int Add(Team team)
    {
        Teams.Add(team);
        return Teams.Count - 1;
    }

    /// <summary>
    /// Returns the ship's position in InitialShips; Close copies that list in order, so the value
    /// matches the ship's slot in _ships and in every per-ship array.
    /// </summary>
    public int Add(VBoidShip ship)
    {
        InitialShips.Add(ship);
        return InitialShips.Count - 1;
    }

    /// <summary>
    /// Call once all ships are added: the per-ship arrays are sized to that count, and all ships
    /// start in the Disengage list.
    /// </summary>
    public void Close()
    {
        _ships = InitialShips.ToList();
        _accumulatedAvoidance = new Vector3[_ships.Count];
        _accumulatedMove = new Vector3[_ships.Count];
        _accumulatedHeading = new Vector3[_ships.Count];
        _localEnemies = Enumerable
            .Range(0, _ships.Count)
            .Select(i => new List<int>(_ships.Count / 2))
            .ToArray();

        var tacticsCount = (int)Tactic.Count;
        _shipsByTactic = new List<VBoidShip>[tacticsCount];
        _addedToTactic = new List<VBoidShip>[tacticsCount];
        _removedFromTactic = new List<VBoidShip>[tacticsCount];
        for (var i = 0; i < (int)Tactic.Count; i++) {
            _shipsByTactic[i] = new List<VBoidShip>();
            _addedToTactic[i] = new List<VBoidShip>();
            _removedFromTactic[i] = new List<VBoidShip>();
        }
        _shipsByTactic[(int)Tactic.Disengage] = _ships.ToList();
    }

    /// <summary>
    /// Fills by doubling copies: seed slot 0, copy blocks of 1, 2, 4… behind themselves, then copy
    /// the remainder. For n = 10 the copies fill 2, 4 and 8 slots, the loop stops at i = 8 (8 &gt;
    /// 5), and the last copy fills the final 2. An empty array returns at once.
    /// </summary>
    public static void SetArray<T>(T[] array, T elem)
    {
        var n = array.Length;
        if (n == 0) {
            return;
        }

        array[0] = elem;
        int i;
        for (i = 1; i <= n / 2; i *= 2) {
            System.Array.Copy(array, 0, array, i, i);
        }
        System.Array.Copy(array, 0, array, i, n - i);
    }
}
}
