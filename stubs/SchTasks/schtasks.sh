#!/usr/bin/env bash
# Stand-in for the Windows Task Scheduler's SchTasks.exe: it records tasks and runs nothing. stubs/start.sh installs it
# where the program's "<System folder>\SchTasks.exe" reaches it under Mono. Only what Default.JobShortcutAndOnDemand.cs (DSCreateMShortcut)
# and Default.Settings.cs (PelvotorAgent_AtiveServer) call:
#   /Create /SC s [/MO n] [/RI n [/DU hhmm [/K]]] [/SD date] /ST hh:mm /TN name /F [/RU user /RP pw] /RL level /TR cmd
#       writes $EVVERO_STATE/schtasks/<name>.task (EVVERO_STATE: /tmp/evvero-state), one NAME=value a line: the name,
#       the schedule switches, the run-as user (never its password) and the command line, replacing the task's file
#   /Delete /TN name /F [/U user /P pw]     removes that file
#   /Query /TN name /FO LIST                lists the task (what the program reads back after /Create)
#   /Run /TN name                           refused: nothing runs the recorded tasks
# Answers as SchTasks.exe does: "SUCCESS: ..." and exit code 0, or "ERROR: ..." on stderr and exit code 1.
DIR="${EVVERO_STATE:-/tmp/evvero-state}/schtasks"
declare -A opt
while [ $# -gt 0 ]; do
  case "${1,,}" in
    /create|/delete|/query|/run) action="${1,,}" ;;
    /k|/f) opt[${1,,}]=yes ;;
    /sc|/mo|/ri|/du|/sd|/st|/tn|/ru|/rp|/rl|/tr|/u|/p|/fo) opt[${1,,}]="${2-}"; shift ;;
    *) echo "ERROR: Invalid argument/option - '$1'." >&2; exit 1 ;;
  esac
  shift
done
name="${opt[/tn]-}"
file="$DIR/${name//\//_}.task"
[ -n "$name" ] && [ -n "${action-}" ] || { echo "ERROR: Invalid syntax." >&2; exit 1; }
[ "$action" = /create ] || [ -f "$file" ] || { echo "ERROR: The system cannot find the file specified." >&2; exit 1; }
case "$action" in
  /create)
    mkdir -p "$DIR"
    { echo "# A task recorded by the stand-in for the Windows Task Scheduler's SchTasks.exe (stubs/SchTasks); nothing runs it."
      echo "TaskName=$name"
      for k in sc mo ri du k sd st rl; do [ -n "${opt[/$k]+x}" ] && echo "${k^^}=${opt[/$k]}"; done
      echo "RunAsUser=${opt[/ru]-}"
      echo "TaskToRun=${opt[/tr]-}"; } >"$file"
    echo "SUCCESS: The scheduled task \"$name\" has successfully been created." ;;
  /delete) rm -f "$file"; echo "SUCCESS: The scheduled task \"$name\" was successfully deleted." ;;
  /query)
    printf '\r\nFolder: \\\r\n'
    printf '%-38s%s\r\n' "HostName:" "$HOSTNAME" "TaskName:" "\\$name" "Next Run Time:" "N/A" "Status:" "Ready" \
      "Task To Run:" "$(sed -n 's/^TaskToRun=//p' "$file")" ;;
  /run) echo "ERROR: The stand-in records tasks and runs none: run its TaskToRun line by hand ($file)." >&2; exit 1 ;;
esac
