#!/bin/sh
# Stand-in for the product's install, cleanup, uninstall and post-install packages:
# the first argument is the exit code to answer with, the rest is recorded in actions.log.
code=$1
shift
echo "$*" >> actions.log
exit $code
