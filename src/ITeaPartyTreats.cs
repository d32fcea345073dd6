/*
 * Controls tea-party treats per pet id: prepare and distribute them with end callbacks, copy,
 * fetch, reset or remove each pet's treat part as a Transform, and move parts between pet and
 * table.
 */
using System;
using UnityEngine;

public interface ITeaPartyTreats {
    bool Avaible { get; }
    void PrepareToDistribute(Action onEnd);
    void Distribute(Action onEnd);
    Transform ForPet(int petId);
    void ResetForPet(int petId);
    Transform CopyTreatPart(int petId);
    bool RemoveCopyTreatPart(int petId);
    Transform GetCopyTreatPart(int petId);
    void MoveTreatPartToPet(PetController pet);
    void MoveTreatPartToTable(int petId);
    void StopTreatPartMovingToPet(int petId);
    void StopTreatPartMovingToTable(int petId);
    void EndParty();
    int DecorId { get; }
}
