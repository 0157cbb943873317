#!/bin/sh
# Stand-in for the editor program (a host program that is not rebuilt here): records the courseware folder it was
# asked to open and the mode (Edit or Use), one line each, in $EDITOR_LOG (default: opened.log beside this file).
echo "$1 $2" >> "${EDITOR_LOG:-$(dirname "$0")/opened.log}"
