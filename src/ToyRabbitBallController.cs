/*
 * Keeps the base toy behaviour unchanged; only the type differs.
 */
using UnityEngine;

public class ToyRabbitBallController : ToyController
{
}
