/*
 * Stand-in for the native libqxt.dll (see README): the board's digital ports, each output line
 * looped back to the input line of the same number.
 */
#include "qxt.h"

static uint64_t outputs;

uint64_t qxt_outputs(void) { return outputs; }
uint64_t qxt_inputs(void) { return outputs; }
