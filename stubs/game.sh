#!/bin/sh
# Stand-in for the game, a host program that is not part of this project: the updater restarts it
# at the end of an update. It only records that it was started, with a line on its output and one
# appended to game-started.log beside it.
echo "Game started"
echo "Game started $(date)" >> "$(dirname "$0")/game-started.log"
